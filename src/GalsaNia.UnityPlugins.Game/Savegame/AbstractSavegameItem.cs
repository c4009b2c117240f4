/*
 * Base for save entries. It holds version, episode, chapter, timing and the gamestate XML, leaves
 * type, name, episode flags and raw data to subclasses, and sorts entries by creation time.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
    public abstract class AbstractSavegameItem : IComparable<AbstractSavegameItem>
    {
        private string _scene;

        public abstract SavegameType Type { get; set; }

        public abstract bool EpisodeCompleteSavegame { get; set; }
        public abstract string TargetedEpisode { get; set; }

        public virtual string Version { get; set; }
        public virtual string Episode { get; set; }
        public virtual string Chapter { get; set; }

        public virtual DateTime CreationDateTime { get; set; }
        public virtual TimeSpan TimePlayed { get; set; }
        public virtual XmlElement Gamestate { get; set; }
        public abstract string Name { get; set; }

        public virtual string Filename { get; set; }

        /// <summary>
        /// Compares other against this, so sorting puts the newest save first: a save from a later
        /// time sorts before an earlier one.
        /// </summary>
        public int CompareTo(AbstractSavegameItem other)
        {
            return other.CreationDateTime.CompareTo(CreationDateTime);
        }

        public override string ToString() 
        {
		    return string.Format("[{0}] {1} - {2}", Type, Name, TimePlayed);
	    }

        public string CurrentScene
        {
            get
            {
                // Reads the sceneid attribute of the gamestate's currentscene child once and
                // caches it. Without that child the value is "unknown", and an empty attribute is
                // looked up again on each call.
                if (string.IsNullOrEmpty(_scene))
                {
                    XmlElement element = Gamestate.SelectSingleNode ("currentscene") as XmlElement;
                    if (element != null)
                        _scene = element.GetAttribute ("sceneid");
                    else
                        _scene = "unknown";
                }
                return _scene;
            }
        }

        public enum SavegameType
        {
            Default,
            Quicksave,
            Autosave
        }

        public abstract Byte[] GetData();
    }
}
