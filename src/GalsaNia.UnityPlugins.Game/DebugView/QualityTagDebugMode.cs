/*
 * Provides a debug page for each QualityTag found in the current scene. It prints the current
 * quality level, then each tag's object name and a green or red button showing that tag's flag for
 * the level. Clicking the button flips the flag and asks the filter manager to reapply tags. The
 * list is emptied when a scene change starts and refilled once the change completes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// displays a bunch of QualityTags per scene
    /// based on the current quality setting we can disable some of the 
    /// object tags
    /// </summary>
    class QualityTagDebugMode : DebugMode
    {
        /// <summary>
        /// The list stays empty until the first OnSceneChanged, so nothing is listed before a scene
        /// change has completed.
        /// </summary>
        private List<QualityTag> qualityTags = new List<QualityTag>();

        public QualityTagDebugMode(DebugView view) : base(view) { }

        public override string Name
        {
            get
            {
                return "QualityTags";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public override void Update()
        {
            // No updates needed
        }

        public override void PrintContent()
        {
            // display current quality setting
            QualityManager.QualityLevel currentQurality = View.Application.Config.Data.Quality;
            GUILayout.Label(currentQurality.ToString());

            foreach (QualityTag tag in qualityTags)
            {
                PrintQualityTagToggle(tag, currentQurality);
            }
        }

        private void PrintQualityTagToggle(QualityTag tag, QualityManager.QualityLevel quality)
        {
            GUILayout.Label(tag.gameObject.name);

            // For example, at High with tag.high false, the button is red and shows "False".
            // Clicking it sets tag.high to true and notifies the filter manager.
            bool active = QualityTagActive(tag, quality);
            if (active)
                SetGuiBackgroundColor(Color.green);
            else
                SetGuiBackgroundColor(Color.red);

            if (GUILayout.Button(active.ToString()))
            {
                ToggleQualityTag(tag, quality);
            }

            // This pairs with the colour set above, so the colour applies only to this tag's
            // button and not to the next label.
            RestoreGuiBackgroundColor();
        }

        private bool QualityTagActive(QualityTag tag, QualityManager.QualityLevel quality)
        {
            switch (quality)
            {
                case QualityManager.QualityLevel.Low:
                    return tag.low;
                case QualityManager.QualityLevel.Medium:
                    return tag.medium;
                case QualityManager.QualityLevel.High:
                    return tag.high;
                case QualityManager.QualityLevel.Ultra:
                    return tag.high; // QualityTag doesn't have an ultra flag
                // Levels not covered here show as inactive (red).
                default:
                    return false;
            }
        }

        private void ToggleQualityTag(QualityTag tag, QualityManager.QualityLevel quality)
        {
            // For a level with no case, no flag changes, but the filter manager is still notified.
            switch (quality)
            {
                case QualityManager.QualityLevel.Low:
                    tag.low = !tag.low;
                    break;

                case QualityManager.QualityLevel.Medium:
                    tag.medium = !tag.medium;
                    break;

                case QualityManager.QualityLevel.High:
                    tag.high = !tag.high;
                    break;

                case QualityManager.QualityLevel.Ultra:
                    tag.high = !tag.high; // QualityTag doesn't have an ultra flag
                    break;
            }

            // make the gameObject match the new target state
            View.Application.FilterManager.OnQualityTagsChanged();
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            // Clearing at the start drops references to tags from the scene being left.
            qualityTags.Clear();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            // FindObjectsOfType returns only active objects, so tags on inactive objects are not
            // listed.
            var allTags = GameObject.FindObjectsOfType(typeof(QualityTag));
            foreach (UnityEngine.Object obj in allTags)
            {
                QualityTag tag = (QualityTag)obj;
                qualityTags.Add(tag);
            }
        }
    }
}
