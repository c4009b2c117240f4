/*
 * Gamepad-driven debug page for render and quality settings. Update polls the A, B, X and Y
 * joystick buttons each frame. PrintContent shows the main camera's rendering path and depth
 * texture mode, plus one button per quality level. Every quality change goes through SetQuality,
 * which writes the application config and applies it. Stepping through quality levels wraps around
 * the QualityLevel enum in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    class QualityDebugMode : DebugMode {
        public override string Name { get { return "Quality"; } }
        public override string Description {
            get {
                return
@"[A] Toggle RenderMode
[B] Toggle PostFX
[Y] Next Quality
[X] Previous Quality";
            }
        }

        /// <summary>
        /// Starts as -1, which matches no RenderingPath value, so the first A press picks the first
        /// value of the enum.
        /// </summary>
        RenderingPath _renderMode = (RenderingPath)(-1);

        public QualityDebugMode(DebugView view)
            : base(view) {
        }

        public override void Update() {
            if (Input.GetKeyDown(KeyCode.JoystickButton0)) { // A
                SetRenderMode(NextRenderMode(_renderMode));
            }

            if (Input.GetKeyDown(KeyCode.JoystickButton1)) { // B
                TogglePostFX();
            }

            if (Input.GetKeyDown(KeyCode.JoystickButton2)) PreviousQuality();
            if (Input.GetKeyDown(KeyCode.JoystickButton3)) NextQuality();
        }

        void TogglePostFX() {
            // Each ImageEffects component found is flipped on its own, so a mix of enabled and
            // disabled effects stays mixed, with every state swapped.
            foreach (var fx in UnityEngine.Object.FindObjectsOfType(typeof(ImageEffects)))
                ((ImageEffects)fx).enabled = !((ImageEffects)fx).enabled;
        }

        RenderingPath NextRenderMode(RenderingPath renderMode) {
            var allModes = new List<RenderingPath>(Enum.GetValues(typeof(RenderingPath)).Cast<RenderingPath>());
            int current = allModes.IndexOf(_renderMode);
            // Wraps from the last value back to index 0; when the field holds no listed value,
            // IndexOf gives -1 and (-1 + 1) % Count is also 0.
            var newRenderMode = allModes[(current + 1) % allModes.Count];
            return newRenderMode;
        }

        void SetRenderMode(RenderingPath renderingPath) {
            _renderMode = renderingPath;


        }

        public override void PrintContent() {
            if (Camera.main != null) {
                var text = Camera.main.renderingPath.ToString();
                GUILayout.Label(text);
                text = Camera.main.depthTextureMode.ToString();
                GUILayout.Label(text);
            }

            if (View.Application != null) {
                PrintQualityButton(QualityManager.QualityLevel.Ultra);
                PrintQualityButton(QualityManager.QualityLevel.High);
                PrintQualityButton(QualityManager.QualityLevel.Medium);
                PrintQualityButton(QualityManager.QualityLevel.Low);
            }
        }

        void PrintQualityButton(QualityManager.QualityLevel type) {
            var current = View.Application.Config.Data.Quality;
            // The level stored in config gets a blue background; RestoreGuiBackgroundColor runs
            // after every button so the tint does not carry over to the next one.
            if (current == type)
                SetGuiBackgroundColor(Color.blue);
            if (GUILayout.Button(type.ToString()))
                SetQuality(type);
            RestoreGuiBackgroundColor();
        }

        void ShiftQuality(int delta) {
            if (View.Application == null)
                return;
            var current = (int)View.Application.Config.Data.Quality;
            var levels = Enum.GetValues(typeof(QualityManager.QualityLevel)).Length;

            // Treats QualityLevel values as numbered 0 to levels-1. With 4 levels, current 0 and
            // delta -1 give -1 here, and the next line maps that to 3; current 3 and delta 1 give
            // 0.
            var next = (current + delta) % levels;
            next = ((next % levels) + levels) % levels; // Modulo does not what it should for negative values we need ((N % m) + m) % m

            SetQuality((QualityManager.QualityLevel)next);
        }

        void NextQuality() {
            ShiftQuality(1);
        }

        void PreviousQuality() {
            ShiftQuality(-1);
        }

        void SetQuality(QualityManager.QualityLevel quality) {
            if (View.Application == null)
                return;
            View.Application.Config.Data.Quality = quality;
            View.Application.Config.ApplyChanges(true);
        }
    }
}
