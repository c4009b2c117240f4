/*
 * Puts an instance of renderObject under the first grandchild whose name contains "GRP", one for
 * each direct child of this object. Each instance gets SubtleShake and SimpleScaleFlicker
 * components. Once a camera is available, Update turns all instances to face the camera's forward
 * direction, and only once. On every frame it writes alpha into the material's colour.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class AnimatedStarRenderObjects : MonoBehaviour,  IApplicationComponentBehaviour<CameraManager>
    {
        public GameObject renderObject;
        public Material material;

        /// <summary>
        /// Set after the first successful orientation, so the stars keep that rotation even if the
        /// camera moves later.
        /// </summary>
        private bool orientationHasBeenSet = false;
        /// <summary>
        /// Filled in Start; Update rotates only the instances listed here.
        /// </summary>
        private List<GameObject> stars = new List<GameObject>();
        private CameraManager cameraManager;

        /// <summary>
        /// Copied into the alpha of the material's _Color on every frame, so changes to this field
        /// show up on the next Update.
        /// </summary>
        public float alpha;

        void Start()
        {
            var childCount = transform.childCount;
            
            for (var i = 0; i < childCount; i++)
            {
                var child = transform.GetChild(i);
                var grandChildCount = child.childCount;
                var foundGRPChild = false;
                // The loop ends at the first matching grandchild, so a child with several "GRP"
                // grandchildren still gets only one instance.
                for (var j = 0; j < grandChildCount && !foundGRPChild; ++j)
                {
                    var grandChild = child.GetChild(j);
                    if (grandChild.name.Contains("GRP"))
                    {
                        var star = Instantiate(renderObject) as GameObject;
                        // The scale and position are reset after parenting, so each instance sits
                        // at its grandchild's origin and takes on its scale.
                        star.transform.parent = grandChild;
                        star.transform.localScale = Vector3.one;
                        star.transform.localPosition = Vector3.zero;

                        var subtleShake = star.AddComponent<SubtleShake>();
                        subtleShake.positionSpeed = .2f;
                        subtleShake.positionAmplitude = .5f;

                        SimpleScaleFlicker scaleFlicker = star.AddComponent<SimpleScaleFlicker>();

                        stars.Add(star);

                        foundGRPChild = true;
                    }
                }
            }
        }

        void Update()
        {
            // Waits until the camera manager has been injected and its current camera exists, so
            // the rotation can happen on a later frame than Start.
            if (!orientationHasBeenSet && cameraManager != null && cameraManager.CurrentCamera.Camera != null)
            {
                // All stars get the same rotation, with their forward axis matching the camera's
                // view direction.
                Quaternion lookRotation = Quaternion.LookRotation(cameraManager.CurrentCamera.Camera.transform.forward);
                foreach (var star in stars)
                    star.transform.rotation = lookRotation;

                orientationHasBeenSet = true;
            }

            if (material != null)
            {
                material.SetColor("_Color", new Color(1f, 1f, 1f, alpha));
            }
        }

        public void SetComponent(CameraManager component)
        {
            cameraManager = component;
        }
    }
}
