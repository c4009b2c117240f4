/*
 * Static helpers that walk the transform hierarchy, either upward to build a path or depth-first
 * downward to find tagged objects or re-toggle colliders. They also look up scene objects by their
 * SceneObjectIdentifier asset ids and switch a Behaviour on or off if one exists.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class GameObjectUtil
    {
        public static string GetGameObjectPath(GameObject go)
        {
            string path = "";
            GameObject y = go;
            while (y != null)
            {
                // Names are prepended while climbing to the root, so Door under Level yields
                // "/Level/Door"; a null object yields "".
                path = "/" + y.name + path;
                if (y.transform.parent != null)
                    y = y.transform.parent.gameObject;
                else y = null;
            }
            return path;
        }
        public static GameObject FindGameObjectByAssetId(string assetId, string positionId = null)
        {
            Object[] objects = Object.FindObjectsOfType(typeof(SceneObjectIdentifier));
            for (int i = 0; i < objects.Length; i++)
            {
                SceneObjectIdentifier obj = (SceneObjectIdentifier)objects[i];
                // A primary asset id match must also carry positionId when one is given; an
                // alternative id match ignores positionId. The first hit in FindObjectsOfType
                // order wins.
                if (obj.AssetId == assetId)
                    if (string.IsNullOrEmpty(positionId) || obj.HasPositionId(positionId))
                        return obj.gameObject;
                if (obj.AlternativeAssetIds != null && obj.AlternativeAssetIds.Contains(assetId))
                    return obj.gameObject;
            }
            return null;
        }
        public static GameObject FindChildWithTag(GameObject obj, string tag)
        {
            // Pre-order depth-first search that includes obj itself and returns the first tagged
            // object found.
            if (obj.CompareTag(tag))
            {
                return obj;
            }

            foreach (Transform childTransform in obj.transform)
            {
                var go = FindChildWithTag(childTransform.gameObject, tag);
                if (go != null)
                    return go;
            }

            return null;
        }

        public static string[] FindChildNamesWithTag(GameObject root, string tag)
        {
            var results = new List<GameObject>();

            CollectTags(root, tag, results);

            var strings = new List<string>();

            foreach (var result in results)
            {
                // Names are not deduplicated, so two tagged objects with the same name both
                // appear.
                strings.Add(result.name);
            }

            return strings.ToArray();
        }

        private static void CollectTags(GameObject obj, string tag, List<GameObject> results)
        {
            if (obj.CompareTag(tag))
                results.Add(obj);

            foreach (Transform t in obj.transform)
            {
                CollectTags(t.gameObject, tag, results);
            }
        }

        internal static void UpdateColliders(GameObject gameObject)
        {
            // Only enabled colliders are switched off and on again, ending enabled; disabled ones
            // stay off. Children are visited either way.
            if (gameObject.collider != null && gameObject.collider.enabled)
            {
                gameObject.collider.enabled = false;
                gameObject.collider.enabled = true;
            }
            foreach (Transform t in gameObject.transform)
            {
                UpdateColliders(t.gameObject);
            }
        }

        public static void EnableBehavior<T>(this Transform owner, bool enable) where T : Behaviour
        {
            //is there even a bahviour?
            var isEmpty = owner.GetComponent<T>() == null;

            // Does nothing when the transform has no component of type T.
            if (isEmpty)
                return;

            var obj = owner.GetComponent<T>();
			obj.enabled = enable;
		}
    }
}
