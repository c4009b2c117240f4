/*
 * Renders text meshes and textures into an offscreen RenderTexture with immediate-mode GL calls.
 * Create allocates the target and records an aspect correction. Drawing then belongs between
 * Begin, which pushes the GL matrix and binds the texture as render target, and End, which pops
 * that matrix. DrawText and DrawTexture reuse one glyph mesh and one rect across calls rather than
 * allocating per draw.
 */
using UnityEngine;
using DrateVik.TextBox;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class DynamicTexture
    {
        /// <summary>
        /// Aspect correction multiplied into the text scale, set once by Create; it stays (1,1) for
        /// square targets.
        /// </summary>
        Vector2                         _ratio                  = Vector2.one;
        Vector3                         _pos                    = Vector3.zero;
        Vector3                         _scale                  = Vector3.one;
        Quaternion                      _rot                    = Quaternion.identity;
        GlyphMesh                       _glyph                  = new GlyphMesh();
        RenderTexture                   _texture                = null;
        Rect                            _rect;

        const float MAGIC_NUMBER = 0.235f;

        public float LastHeight {
            // Height of the mesh bounds from the most recent DrawText, in mesh units before the
            // draw transform is applied.
            get { return _glyph.Mesh.bounds.size.y; }
        }

        public Texture Texture {
            get { return _texture; }
        }
        
        public void Create (string name, int width, int height, int depth, RenderTextureFormat format) {
            // For a 512x256 target, width is greater than height, so _ratio.y becomes 2 and
            // _ratio.x stays 1.
            if(width != height) {
                if(width > height)
                    _ratio.y = (float)width / (float)height;
                else
                    _ratio.x = (float)height / (float)width;
            }

            _texture = new RenderTexture(width, height, depth, format);
            _texture.name = name;
        }

        public void Begin () {
            GL.PushMatrix();
            Graphics.SetRenderTarget(_texture);
        }

        public void End () {
            // Pairs with Begin, which pushed the matrix being popped here.
            GL.PopMatrix();
        }

        public void DrawText (Vector2 pos, string text, CCFont font, Material material, float scale) {
            GL.LoadOrtho();
            if(material.SetPass(0))
            {
                _glyph.Font       = font;
                _glyph.Text       = text;
                _pos.x            = pos.x;
                // Makes pos.y count down from the top. Example: _ratio.y 2, pos.y 0.25, scale 0.1
                // gives 1 + 0.0235 - 0.5 = 0.5235, and _scale becomes (0.1, 0.2).
                _pos.y            = 1.0f + MAGIC_NUMBER*scale -  pos.y * _ratio.y;
                _scale.x          = scale*_ratio.x;
                _scale.y          = scale*_ratio.y;
                
                Graphics.DrawMeshNow(_glyph.Mesh, Matrix4x4.TRS(_pos,_rot,_scale));
            }
            else LogMaterialSetPassFailed(material);
        }     

        public void DrawTexture(Vector2 pos, Texture tex, Material material = null)
        {
            // Pixel coordinates with the origin at the top-left of the target.
            GL.LoadPixelMatrix(0, _texture.width, _texture.height, 0);
            // With no material, the texture is drawn without setting a pass.
            if(material == null || material.SetPass(0))
            {
                // pos is a fraction of the target size, so (0.5, 0.25) on 512x256 gives (256, 64).
                // The size is the source texture's own pixel size, unscaled.
                _rect.x = pos.x * _texture.width;
                _rect.y = pos.y * _texture.height;
                _rect.width = tex.width;
                _rect.height = tex.height;
                
                Graphics.DrawTexture(_rect, tex);
            }
            else LogMaterialSetPassFailed(material);
        }        

        void LogMaterialSetPassFailed(Material material)
        {
            Debug.LogWarning(string.Format("could not set pass on material: {0}", material.name));
        }

        public void Clear () {
            Clear(Color.clear);
        }

        public void Clear (Color c) {
            GL.Clear(true, true, c);
        }

        public void Release () {
            if(_texture != null)
                _texture.Release();
        }

        public bool IsCreated () {
            return _texture != null && _texture.IsCreated();
        }
    }
}
