/*
 * Turns its object every frame to face a camera, using the camera's up direction. It uses
 * referenceCamera when that is set, and otherwise the CameraManager's current camera, which
 * arrives through SetComponent. With DirectLookAt the object points at the camera position;
 * without it the object lies parallel to the camera plane.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [AddComponentMenu("GalsaNia/Camera/Billboard")]
    class Billboard : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
    {
        private CameraManager mgr = null;

        public Camera referenceCamera = null;
        public Vector3 upVector = Vector3.up;

        /// <summary>
        /// When enabled, the object looks directly at the camera.
        /// When disabled, the object is aligned parallel to the camera plane.
        /// </summary>
        public bool DirectLookAt = false;

        #region Monobehaviour

        public void Update()
        {
            Camera referenceCam = referenceCamera;
            // The inspector field wins. If neither camera is available, the object keeps its
            // rotation.
            if (referenceCam == null && mgr != null && mgr.CurrentCamera != null)
                referenceCam = mgr.CurrentCamera.Camera;

            if (referenceCam != null)
            {
                // Use the camera's up direction
                Vector3 referenceUp = referenceCam.transform.rotation * Vector3.up;
                
                if (DirectLookAt)
                {
                    transform.LookAt(referenceCam.transform, referenceUp);

                    // After LookAt, the object gets the smallest rotation that brings its local up
                    // onto world up. This removes the roll that LookAt took from the camera's up.
                    Quaternion diffToRefUp = Quaternion.FromToRotation(transform.rotation * Vector3.up, Vector3.up);
                    transform.rotation = diffToRefUp * transform.rotation;
                }
                else
                {
                    // The target is one unit behind the object along the camera's back direction.
                    // The object's forward then runs against the camera's forward, so it faces the
                    // camera plane whatever its position on screen.
                    Vector3 targetPos = transform.position + (referenceCam.transform.rotation * Vector3.back);
                    transform.LookAt(targetPos, referenceUp);
                }
            }
        }

        #endregion

        #region Implement IApplicationComponentBehaviour

        public void SetComponent(CameraManager component)
        {
            mgr = component;
        }

        #endregion
    }
}
