/*
 * Collects position and rotation error samples from the OnTargetMatching event of each
 * AvatarController found in the scene and shows, for each controller name, the sample count and
 * the average errors in the debug GUI. The constructor subscribes to the controllers present at
 * that moment. OnSceneChange unsubscribes from the current controllers before the switch, and
 * OnSceneChanged subscribes to the controllers of the new scene. Samples are only ever added, so
 * the averages keep accumulating across scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    class MotionDebugMode : DebugMode
    {
        private struct MotionErrorData
        {
            public Vector3 Pos;
            public float Angle;
        }

        public override string Name
        {
            get { return "Motion"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Keyed by the sender's GameObject name, so controllers that share a name pool their
        /// samples into one list.
        /// </summary>
        private Dictionary<string, List<MotionErrorData>> _data = new Dictionary<string, List<MotionErrorData>>();

        public MotionDebugMode(DebugView view) : base(view)
        {
            foreach (var avc in UnityEngine.Object.FindObjectsOfType<AvatarController>())
                avc.OnTargetMatching += OnMotionError;
        }

        public override void Update()
        {
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            base.OnSceneChange(request);

            foreach (var avc in UnityEngine.Object.FindObjectsOfType<AvatarController>())
                avc.OnTargetMatching -= OnMotionError;
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);

            foreach (var avc in UnityEngine.Object.FindObjectsOfType<AvatarController>())
                avc.OnTargetMatching += OnMotionError;
        }

        private void OnMotionError(AvatarController sender, Vector3 posError, float rotError)
        {
            // The first sample for a name creates its list, so every list that exists holds at
            // least one entry.
            if (!_data.ContainsKey(sender.name))
                _data[sender.name] = new List<MotionErrorData>();

            _data[sender.name].Add(new MotionErrorData()
            {
                Angle = rotError,
                Pos = posError
            });
        }

        public override void PrintContent()
        {
            foreach (var kvp in _data)
            {
                int count = kvp.Value.Count;

                GUILayout.Label(kvp.Key + " #" + count + " samples");

                // Average throws on an empty sequence, and this guard keeps the block away from
                // empty lists.
                if (count > 0)
                {
                    GUILayout.Label("Angle: " + kvp.Value.Average(md => md.Angle));

                    Vector3 average = Vector3.zero;

                    foreach (var v in kvp.Value.Select(md => md.Pos))
                        average += v;

                    // Sums the vectors and then scales by 1/count; for example, errors (1,0,0) and
                    // (3,0,2) give (2,0,1).
                    average *= 1.0f / count;

                    GUILayout.Label("Pos X:" + average.x.ToString("0.000") + " Y:" + average.y.ToString("0.000") + " Z:" + average.z.ToString("0.000"));
                }

                GUILayout.Label(" ");
            }
        }
    }
}
