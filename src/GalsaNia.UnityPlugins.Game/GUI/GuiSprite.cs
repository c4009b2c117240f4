using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	/// <summary>
	/// A GuiSprite is a 2D quad textured with a texture atlas. It allows to define a
	/// source region on the texture, a color tint with alpha value and a color saturation.
	/// </summary>
	public class GuiSprite : Drawable, ICloneable
	{
		/** Quad mesh. */
		private Mesh _quadMesh = new Mesh();
		/** Material of the sprite. */
		private Material _material = null;
		/** Ignore the alpha value of texture */
		private bool _ignoreAlpha = false;
		/** Flip texture UVs horizontally */
		private bool _flip = false;
		/** Color of the sprite. */
		private Color _color = new Color(1f, 1f, 1f);
        /// <summary>
        /// This value is sent to the shader as _Saturation. A value of 1 is the starting value.
        /// </summary>
        private float _saturation = 1f;
		/** Source region of the sprite. */
		private Rect _sourceRegion;
		/** The texture atlas which holds the source texture. */
		private Texture _textureAtlas;

		/// <summary>
		/// Sets a value indicating whether this sprite ignores the alpha value the texture.
		/// </summary>
		/// <value><c>true</c> if ignore alpha value of texture; otherwise, <c>false</c>.</value>
		public bool IgnoreAlpha { set { _ignoreAlpha = value; _material = null; RebuildMaterial(); } }
		/// <summary>
		/// Sets a value indicating whether this sprite is drawn with the flipping shader.
		/// </summary>
		/// <value><c>true</c> if the texture is flipped; otherwise, <c>false</c>.</value>
		public bool Flip { set { _flip = value; _material = null; RebuildMaterial(); } }

		/// <summary>
		/// Gets or sets the source region on the texture atlas.
		/// </summary>
		public Rect SourceRegion
		{
			get { return _sourceRegion; }
			set 
			{
                // An unchanged region skips the mesh rebuild and the property update.
                if (_sourceRegion != value)
                {
                    _sourceRegion = value;
                    RebuildQuadMesh();
                    UpdateProperties();
                }
			}
		}

		/// <summary>
		/// Gets or sets the texture atlas.
		/// </summary>
		public Texture TextureAtlas
		{
			get { return _textureAtlas; }
			set 
			{
                if (_textureAtlas != value)
                {
                    _textureAtlas = value;
                    // The atlas size feeds the UV calculation, so both the material texture and
                    // the mesh are rebuilt.
                    Rebuild();
                    UpdateProperties();
                }
			}
		}

		/// <summary>
		/// Gets or sets the color of this sprite.
		/// </summary>
		public override Color Color 
		{ 
			get { return _color; } 
			set 
            {
                if (_color != value)
                {
                    _color = value;
                    RebuildMaterial();
                    UpdateProperties();
                }
            }
		}

		/// <summary>
		/// Gets or sets the saturation value of this sprite.
		/// </summary>
        public float Saturation
        {
            get { return _saturation; }
            set
            {
                if (_saturation != value)
                {
                    _saturation = value;
                    RebuildMaterial();
                    UpdateProperties();
                }
            }
        }

        public GuiSprite(string name)
            :base(name)
		{
			_material = null;
			// The sprite starts at 100 by 100, and the material and mesh are built before the
			// first draw.
			Width = Height = 100;

			Rebuild();
		}

		/// <summary>
		/// Draw the sprite.
		/// </summary>
		public override void Draw(IGuiRenderTarget target)
		{
			// Empty or hidden sprites skip their own draw, but base.Draw still runs.
			if(_quadMesh.vertexCount > 0 && Visible)
			{
				// An empty region is filled in at draw time because the atlas may be assigned
				// after the region.
				ValidateSourceRegion();
				target.Draw(_quadMesh, _material, ScreenTopLeft, ScreenBottomRight, ZDepth);
			}

			base.Draw(target);
		}

		/// <summary>
		/// Rebuild this sprite.
		/// </summary>
		private void Rebuild()
		{
			RebuildMaterial();

			RebuildQuadMesh();
		}

		private void ValidateSourceRegion()
		{
			// A zero width or a zero height counts as empty. For example, a 0×64 region becomes
			// the whole atlas.
			if(_textureAtlas != null && _sourceRegion.width * _sourceRegion.height == 0)
			{
				_sourceRegion.x = 0;
				_sourceRegion.y = 0;
				_sourceRegion.width = _textureAtlas.width;
				_sourceRegion.height = _textureAtlas.height;
				RebuildQuadMesh();
				UpdateProperties();
			}
		}

		private void RebuildMaterial()
		{
            RebuildMaterial(_textureAtlas, _color, _saturation);
		}

        private void RebuildMaterial(Texture texture, Color color, float saturation)
		{
			// An existing material is reused. Only the IgnoreAlpha and Flip setters null it to
			// switch shader, and IgnoreAlpha takes priority over Flip.
			if(_material == null)
			{
				if(_ignoreAlpha)
					_material = new Material(Shader.Find ("GUI/SpriteIgnoreAlpha"));
				else
				if(_flip)
					_material = new Material(Shader.Find ("GUI/SpriteFlip"));
				else
					_material = new Material(Shader.Find ("GUI/Sprite"));
			}

			_material.mainTexture = texture;
			_material.color = color;
            _material.SetFloat("_Saturation", saturation);
		}

		private void RebuildQuadMesh()
		{
			// Without an atlas, all UVs stay at zero.
			Vector2 uvMin = new Vector2(), uvMax = new Vector2();
			if(_textureAtlas != null)
			{
				uvMin.x = _sourceRegion.xMin / _textureAtlas.width;
				// The region's y runs downward from the top, while UV v runs upward, so v is
				// flipped. For example, on a 256-high atlas, region y 0..64 maps to v 0.75..1.0.
				uvMin.y = 1.0f - _sourceRegion.yMax / (_textureAtlas.height);
				uvMax.x = _sourceRegion.xMax / _textureAtlas.width;
				uvMax.y = 1.0f - _sourceRegion.yMin / (_textureAtlas.height);
			}
			RebuildQuadMesh(uvMin, uvMax, new Color(1, 1, 1));
		}

		private void RebuildQuadMesh(Vector2 uvMin, Vector2 uvMax, Color color)
		{
			List<Color> colors = new List<Color>(4);
			List<Vector3> vertices = new List<Vector3>(4);
			List<Vector2> uvs = new List<Vector2>(4);
			List<int> triangles = new List<int>(6);

			// The UVs are added top-left, top-right, bottom-right, bottom-left, in the same order
			// as the vertices below.
			Vector2 uv;
			uv.x = uvMin.x;
			uv.y = uvMax.y;
			uvs.Add(uv);
			uv.x = uvMax.x;
			uvs.Add(uv);
			uv.y = uvMin.y;
			uvs.Add(uv);
			uv.x = uvMin.x;
			uvs.Add(uv);
			
			int faceIndex = vertices.Count;
			// The unit quad spans (0,0) to (1,-1) with y going downward. The render target places
			// it between the screen corners.
			Vector3 vertex = new Vector3();
			vertices.Add(vertex);
			vertex.x += 1.0f;
			vertices.Add(vertex);
			vertex.y -= 1.0f;
			vertices.Add(vertex);
			vertex.x -= 1.0f;
			vertices.Add(vertex);

			colors.Add(color);
			colors.Add(color);
			colors.Add(color);
			colors.Add(color);

			// These two triangles, 0-1-2 and 0-2-3, cover the quad.
			triangles.Add(faceIndex + 0);
			triangles.Add(faceIndex + 1);
			triangles.Add(faceIndex + 2);
			triangles.Add(faceIndex + 0);
			triangles.Add(faceIndex + 2);
			triangles.Add(faceIndex + 3);

			// The mesh is cleared first so old triangle indices never refer to missing vertices
			// while new arrays are assigned.
			_quadMesh.Clear();
			_quadMesh.vertices = vertices.ToArray();
			_quadMesh.colors = colors.ToArray();
			_quadMesh.uv = uvs.ToArray();
			_quadMesh.triangles = triangles.ToArray();
			_quadMesh.RecalculateBounds();
		}

		/// <summary>
		/// Clones this sprite.
		/// </summary>
		public object Clone()
		{
			// TextureAtlas and Parent are object references, so the clone shares them with this
			// sprite.
			return new GuiSprite(Name)
				{
					X = X, Y = Y, ZDepth = ZDepth,
					Width = Width, Height = Height,
					HAnchor = HAnchor, HOrigin = HOrigin,
                    VAnchor = VAnchor, VOrigin = VOrigin,
					Color = Color, Visible = Visible, Pickable = Pickable,
					TextureAtlas = TextureAtlas,
					Parent = Parent
				};
		}

		protected override void DestroyResouces(ApplicationComponents.ResourceManager resources)
		{
			// The material was created by this sprite and is destroyed. The mesh is only cleared.
			GameObject.DestroyImmediate(_material);
			_material = null;
			_quadMesh.Clear();
		}
	}
}
