/*
 * Debug panel for tuning the global music, speech and effect volume modifiers on SoundManager and
 * the per-sound volumes held in SfxInfo.Infos, which maps SfxInfo entries to volume floats.
 * Constructing it sets SfxInfo.enabled to true. Each listed sound can be replayed with its stored
 * volume, hidden by filename, or removed in bulk with Clear. Export writes every entry to a
 * timestamped text file. The atmosphere toggle switches the audio of objects tagged "SoundEffect",
 * and the off state is applied again after each scene change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SfxDebugMode : DebugMode
    {
        public override string Name
        {
            get { return "SFX Mode"; }
        }

        public override string Description
        {
            get { return "Adjust the volume of played SFXes"; }
        }

        /// <summary>
        /// True leaves atmosphere audio as the scene set it; false means tagged sound effects are
        /// switched off.
        /// </summary>
        bool _atmoEnabled = true;

        /// <summary>
        /// Hidden entries are matched by filename, so every entry that shares a hidden filename
        /// disappears from the list.
        /// </summary>
        List<string> _ignore = new List<string>();

        public SfxDebugMode(DebugView view) : base(view)
        {
            SfxInfo.enabled = true;
        }

        public override void Update()
        {
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);

            // Objects in a newly loaded scene have their own audio state, so the off setting has
            // to be applied to them again.
            if (!_atmoEnabled)
                SetAtmo(false);
        }

        public override void PrintContent()
        {
            GUILayout.BeginVertical(GetBackgroundStyle());
            GUILayout.Label("Music (" + SoundManager.MUSIC_VOLUME_MOD.ToString("0.00") + ")");
            SoundManager.MUSIC_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.MUSIC_VOLUME_MOD, 0.0f, 1.0f);

            GUILayout.Label("Speech (" + SoundManager.SPEECH_VOLUME_MOD.ToString("0.00") + ")");
            SoundManager.SPEECH_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.SPEECH_VOLUME_MOD, 0.0f, 1.0f);

            GUILayout.Label("Effects (" + SoundManager.EFFECT_VOLUME_MOD.ToString("0.00") + ")");
            SoundManager.EFFECT_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.EFFECT_VOLUME_MOD, 0.0f, 1.0f);

            if (GUILayout.Button("Export"))
                Export();

            // The label names the state a click switches to: "OFF" while atmosphere is enabled.
            if (GUILayout.Button("Atmo " + (_atmoEnabled ? "OFF" : "ON")))
            {
                _atmoEnabled = !_atmoEnabled;
                SetAtmo(_atmoEnabled);
            }

            if (GUILayout.Button("Clear"))
            {
                _ignore.Clear();
                SfxInfo.Infos.Clear();
            }
            
            var infos = SfxInfo.Infos;
            // Takes a snapshot of the keys, because the slider below assigns infos[info] during
            // the loop, and enumerating the live key collection while doing that would invalidate
            // the enumerator.
            var keys = infos.Keys.ToArray();

            foreach (SfxInfo info in Enumerable.Reverse(keys))
            {
                if (_ignore.Contains(info.Filename))
                    continue;

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("[>]", GUILayout.Width(22)))
                    View.Application.SoundManager.PlayEventSound(info.Target, info.Filename, infos[info], null);
                
                if (GUILayout.Button("[X]", GUILayout.Width(22)))
                    _ignore.Add(info.Filename);

                GUILayout.Label(info.Filename);
                GUILayout.EndHorizontal();

                // The slider value is written straight back into the map, so Export and later
                // replays use the adjusted volume.
                infos[info] = GUILayout.HorizontalSlider(infos[info], 0.0f, 1.0f);
            }

            GUILayout.EndVertical();
        }

        void SetAtmo(bool status)
        {
            var fx = GameObject.FindGameObjectsWithTag("SoundEffect");
            foreach (var atmo in fx)
            {
                // Tagged objects without an audio component are skipped.
                if (atmo.audio != null)
                    atmo.audio.enabled = status;
            }
        }

        void Export()
        {
            string path = PathUtil.CombinePath(PathUtil.GetUserPath(), "sfx_" + DebugKeys.GetDateTime() + ".txt");
            var writer = File.CreateText(path);

            foreach (var info in SfxInfo.Infos)
            {
                // One line per entry, in the form filename;target;volume.
                writer.WriteLine(info.Key.Filename + ";" + info.Key.Target + ";" + info.Value);
            }

            writer.Close();
            View.ShowMessage("SFX Exported to '" + path + "'", 5);
        }
    }
}
