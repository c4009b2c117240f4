/*
 * Remembers one volume per sound, keyed by file name and target, while the static enabled flag is
 * on. Keys are equal when their hashes match, and the hash is taken from the file name and target
 * joined into one string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    public class SfxInfo
    {
        public static bool enabled = false;
        static Dictionary<SfxInfo, float> infos = new Dictionary<SfxInfo, float>();
        public string Filename, Target;

        public SfxInfo(string filename, string target)
        {
            this.Filename = filename;
            this.Target = target;
        }

        override public int GetHashCode()
        {
            return (Filename + Target).GetHashCode();
        }

        override public bool Equals(object obj)
        {
            return (obj.GetHashCode() == GetHashCode());
        }

        static public Dictionary<SfxInfo, float> Infos
        {
            get
            {
                return infos;
            }
        }

        static public float GetVolume(string filename, string target, float volume)
        {
            if (enabled)
            {
                SfxInfo info = new SfxInfo(filename, target);
                // For example, GetVolume("hit", "player", 0.8f) stores 0.8, and a later call for
                // the same pair with 0.5f still returns 0.8. With enabled false, nothing is stored
                // and the volume passed in comes back unchanged.
                if (infos.ContainsKey(info))
                    return infos[info];
                else
                    infos.Add(info, volume);
            }
            return volume;
        }

    }
}
