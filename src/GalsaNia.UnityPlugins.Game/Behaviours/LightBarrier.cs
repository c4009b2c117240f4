/*
 * Draws a light barrier as an extra pass: a second camera renders objects on layer 12 with a
 * replacement shader, and each frame it copies the active camera's view and projection so the pass
 * lines up. The barrier's placement and look go to shaders as global properties taken from this
 * object's transform and public fields. A CameraManager must be handed in through SetComponent
 * before Update does anything.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class LightBarrier : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
    {
        private Camera lightBarrierCamera;
        private CameraManager cameraManager;

        public Color barrierColor;
        public float sharpness;
        public float radius;
        public float radiusSharpness;
        public float extrusion;

        public void Start()
        {
            GameObject go = new GameObject();
            go.name = "lightBarrierCamera";
            lightBarrierCamera = go.AddComponent<Camera>();
            // Clear flags of Nothing keep the image already drawn, and depth 10 makes this camera
            // draw after cameras of lower depth.
            lightBarrierCamera.cullingMask = 1 << 12;
            lightBarrierCamera.clearFlags = CameraClearFlags.Nothing;
            lightBarrierCamera.depth = 10.0f;
			Shader shader = Shader.Find("KA Special/Light Barrier");
            // An empty replacement tag renders every visible object with the barrier shader.
            lightBarrierCamera.SetReplacementShader (shader, "");
        }

        public void Update()
        {
            if (lightBarrierCamera == null)
                return;

            if (cameraManager == null)
                return;

            lightBarrierCamera.enabled = enabled;
            Camera camera = cameraManager.CurrentCamera.Camera;
            lightBarrierCamera.worldToCameraMatrix = camera.worldToCameraMatrix;
            lightBarrierCamera.projectionMatrix = camera.projectionMatrix;

            Shader.SetGlobalVector("_LightBarrierCenter", transform.position);
            Shader.SetGlobalVector("_LightBarrierNormal", transform.forward);
            Shader.SetGlobalVector("_LightBarrierColor", barrierColor);
            Shader.SetGlobalFloat("_LightBarrierSharpness", sharpness);
            Shader.SetGlobalFloat("_LightBarrierRadius", radius);
            Shader.SetGlobalFloat("_LightBarrierRadiusSharpness", radiusSharpness);
            Shader.SetGlobalFloat("_LightBarrierExtrusion", extrusion);
        }

        public void OnDisable()
        {
            if (lightBarrierCamera != null)
                lightBarrierCamera.enabled = false;
        }

        public void SetComponent(CameraManager component)
        {
            cameraManager = component;
        }
    }
}
