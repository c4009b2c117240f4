using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    /// <summary>
    /// Maps the avatar's focus position to the camera target of the current shot:
    /// the nearest "FocusTarget" marker of the shot that belongs to no scene object,
    /// or the avatar itself when the shot has none.
    /// </summary>
    public class FocusTargetMap
    {
        private const string FOCUS_TARGET_TAG = "FocusTarget";

        private List<Transform> _targets = new List<Transform>();

        public void Clear()
        {
            _targets.Clear();
        }

        /// <summary>
        /// Snapshot: markers created later count only after the next Rebuild. Markers under any
        /// SceneObjectIdentifier ancestor, or rejected by the filter, are left out.
        /// </summary>
        public void Rebuild(FilterManager filter)
        {
            _targets.Clear();

            foreach (GameObject go in GameObject.FindGameObjectsWithTag(FOCUS_TARGET_TAG))
            {
                if (!IsSceneObjectPart(go.transform) && filter.IsValid(go))
                    _targets.Add(go.transform);
            }
        }

        public Vector3 Update(Vector3 focusPosition)
        {
            Vector3 result = focusPosition;
            float bestDistance = float.MaxValue;

            foreach (Transform target in _targets)
            {
                // Destroyed markers compare equal to null with Unity's ==, so they are skipped
                // until the next Rebuild.
                if (target == null)
                    continue;

                float distance = Vector3.Distance(focusPosition, target.position);
                // Strict <, so on a tie the earlier marker in the list wins. An empty list returns
                // the input unchanged.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    result = target.position;
                }
            }

            return result;
        }

        private static bool IsSceneObjectPart(Transform t)
        {
            // Checks the transform itself and every ancestor up to the root.
            for (; t != null; t = t.parent)
            {
                if (t.GetComponent<SceneObjectIdentifier>() != null)
                    return true;
            }
            return false;
        }
    }
}
