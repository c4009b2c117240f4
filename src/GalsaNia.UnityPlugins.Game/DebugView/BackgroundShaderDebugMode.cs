/*
 * Provides a debug page with two buttons. Each button retargets every loaded MeshRenderer using
 * either of two known background shaders to the chosen one. Renderers using any other shader are
 * left alone. The buttons appear only when the view has an application.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// This debug mode is going to be used to toggle all background shaders to 
    /// either a dynamic light one or a prelit version. 
    /// </summary>
    class BackgroundShaderDebugMode : DebugMode
    {
        /// <summary>
        /// These names serve both to pick renderers, by comparing shader names, and as lookup names
        /// for Shader.Find, so they must match the shader names exactly.
        /// </summary>
        private static readonly string DYNAMIC = "KA Scene/Bilit Cutout SoftEdge Shadow";
        private static readonly string PRELIT = "KA Scene/Prelit Cutout Soft Edge";

        public override string Name
        {
            get
            {
                return "Background Shader";
            }
        }

        public override string Description
        {
            get
            {
                return "Switch the background shaders between dynamic lights and prelit.";
            }
        }
        
        public BackgroundShaderDebugMode(DebugView view) : base(view) { }

        /// <summary>
        /// No per-frame work is needed, because switching happens only when a button is clicked in
        /// PrintContent.
        /// </summary>
        public override void Update()
        {
        }

        public override void PrintContent()
        {
            if(View.Application != null)
            {
                // only show the buttons if there is an application
                if(GUILayout.Button("Dynamic Lighting"))
                    SwitchShaderTo(DYNAMIC);

                if(GUILayout.Button("Prelit"))
                    SwitchShaderTo(PRELIT);
            }
        }

        private void SwitchShaderTo(string shaderName)
        {
            Shader shader = Shader.Find(shaderName);
            // The scene is searched again on every click, so renderers spawned later are included.
            MeshRenderer[] renderer = GameObject.FindObjectsOfType<MeshRenderer>();
            foreach(MeshRenderer r in renderer)
            {
                // Renderers without a material or shader are skipped before their shader name is
                // read.
                if(r.sharedMaterial == null)
                {
                    continue;
                }
                if(r.sharedMaterial.shader == null)
                    continue;
                string currentShader = r.sharedMaterial.shader.name;
                // Both names are accepted, so the buttons can switch back and forth repeatedly.
                if(currentShader == DYNAMIC || currentShader == PRELIT)
                {
                    r.material.shader = shader;
                }
            }
        }
    }
}
