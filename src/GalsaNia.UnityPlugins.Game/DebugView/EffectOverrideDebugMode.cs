/*
 * Debug view page listing the current scene's image effects, each with three buttons that force it
 * unsupported, defer to the quality settings, or force it supported. The effect list is dropped
 * when a scene change starts and fetched from the EffectManager once it finishes, so nothing is
 * drawn in between. Any click during a PrintContent call notifies the EffectManager once.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    internal class EffectOverrideDebugMode : DebugMode
    {
        /// <summary>
        /// Null between OnSceneChange and OnSceneChanged, and before the first scene change
        /// completes.
        /// </summary>
        private IEnumerable<ImageEffectImplementation> imageEffects = null;

        public EffectOverrideDebugMode(DebugView view)
            : base(view)
        { }

        public override string Name
        {
            get { return "Effect Override"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override void Update()
        { }

        public override void PrintContent()
        {
            if (imageEffects == null)
                return;
            var gfx = View.Application.Config.Data.Quality;
            GUILayout.Label(gfx.ToString());
            bool modified = false;
            foreach (ImageEffectImplementation imageEffectImplementation in imageEffects)
            {
                // Non-short-circuiting |= keeps drawing every effect after one reports a change;
                // || would skip the remaining effects' GUI for that frame.
                modified |= PrintEffectOverride(imageEffectImplementation, gfx);
            }
            if (modified)
                View.Application.EffectManager.OnEffectOverrideChanged();
        }

        /// <summary>
        /// Returns true when any of the three buttons was clicked in this call; effects failing
        /// CheckSupport get only a label.
        /// </summary>
        private bool PrintEffectOverride(ImageEffectImplementation effect, QualityManager.QualityLevel quality)
        {
            bool modified = false;
            GUILayout.Label(effect.ToString());
            bool supported = effect.CheckSupport();
            if (!supported)
            {
                GUILayout.Label("not supported");
            }
            else
            {
                bool settingsSupport = effect.IsSupported(quality);
                // Read before the buttons, so the colours show the state from before any click
                // this frame.
                var check = effect.SupportedOverride;
                // Only the active override is coloured, the others are grey: forcing unsupported
                // shows red when the quality settings also say unsupported, and black when they
                // say supported.
                if (check == EffectSupportedOverride.NotSupported && !settingsSupport)
                    SetGuiBackgroundColor(Color.red);
                else if (check == EffectSupportedOverride.NotSupported)
                    SetGuiBackgroundColor(Color.black);
                else
                    SetGuiBackgroundColor(Color.grey);
                if (GUILayout.Button("ForceUnsupported"))
                {
                    effect.SupportedOverride = EffectSupportedOverride.NotSupported;
                    modified = true;
                }
                var label = "UseDefaultSettings";
                if (check == EffectSupportedOverride.Default)
                {
                    SetGuiBackgroundColor(settingsSupport ? Color.green : Color.red);
                    // For example, the label reads "UseDefaultSettings (True)" on green when the
                    // quality level supports the effect.
                    label += " (" + settingsSupport + ")";
                }
                else
                    SetGuiBackgroundColor(Color.grey);
                if (GUILayout.Button(label))
                {
                    effect.SupportedOverride = EffectSupportedOverride.Default;
                    modified = true;
                }
                // Forcing supported shows green when the settings agree, and black when they would
                // disable the effect.
                if (check == EffectSupportedOverride.Supported && settingsSupport)
                    SetGuiBackgroundColor(Color.green);
                else if (check == EffectSupportedOverride.Supported)
                    SetGuiBackgroundColor(Color.black);
                else
                    SetGuiBackgroundColor(Color.grey);
                if (GUILayout.Button("ForceSupported"))
                {
                    effect.SupportedOverride = EffectSupportedOverride.Supported;
                    modified = true;
                }
                RestoreGuiBackgroundColor();
            }
            return modified;
        }

        public override void OnSceneChange(SceneChange.SceneChangeRequest request)
        {
            imageEffects = null;
        }

        public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
        {
            imageEffects = View.Application.EffectManager.RetrieveEffects();
        }

    }
}
