/*
 * Draws a nine-patch GUI element: a region of a texture atlas whose border margins keep their
 * pixel size while the centre stretches to the element's width and height. Every setter for
 * margins, source region, size, texture, colour or saturation recomputes the outer and inner
 * rectangles and rebuilds the 4×4-vertex mesh or the material, so the data always matches the
 * current settings. `Draw` hands the mesh and material to the render target, together with the
 * element's screen corners and depth. `DestroyResouces` releases the material and empties the
 * mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class NinePatch : Drawable
    {
        private Rect _targetRegion;
        private Rect _sourceRegion;
        private Texture _textureAtlas;
        private Mesh _mesh = new Mesh();
        private Material _material = null;

        /// <summary>
        /// Centre rectangles, in atlas pixels and in element pixels. They are the outer rectangles
        /// shrunk by the four margins.
        /// </summary>
        private Rect _innerSourceRegion = new Rect();
        private Rect _innerTargetRegion = new Rect();

        private int _marginLeft = 0;
        private int _marginRight = 0;
        private int _marginTop = 0;
        private int _marginBottom = 0;

        private Color _color = new Color(1,1,1);

        private float _saturation = 1.0f;

        /// <summary>
        /// The `Width` and `Height` assignments go through the overrides below, so the regions and
        /// mesh are built at a size of 100×100.
        /// </summary>
        public NinePatch(string name)
            : base(name)
        {
            _material = null;
            Width = 100;
            Height = 100;
        }

        public override void Draw(IGuiRenderTarget target)
        {
            // The mesh stays empty until `RebuildMesh` has run with a positive size. Until then
            // only the base drawing happens.
            if (_mesh.vertexCount > 0 && Visible)
            {
                target.Draw(_mesh, _material, ScreenTopLeft, ScreenBottomRight, ZDepth);
            }
            base.Draw(target);
        }


        /// <summary>
        /// Margins are in pixels and apply both to the source region in the atlas and to the target
        /// area, so borders are drawn at their source size.
        /// </summary>
        public int MarginLeft
        {
            get
            {
                return _marginLeft;
            }
            set
            {
                if (_marginLeft != value)
                {
                    _marginLeft = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginRight
        {
            get
            {
                return _marginRight;
            }
            set
            {
                if (_marginRight != value)
                {
                    _marginRight = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginTop
        {
            get
            {
                return _marginTop;
            }
            set
            {
                if (_marginTop != value)
                {
                    _marginTop = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginBottom
        {
            get
            {
                return _marginBottom;
            }
            set
            {
                if (_marginBottom != value)
                {
                    _marginBottom = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }


        /// <summary>
        /// Worked example: a source of (0,0,64,64) with all margins 8 gives an inner source of
        /// (8,8,48,48). An element of 200×100 gives an inner target of (8,8,184,84).
        /// </summary>
        private void UpdateRegions()
        {
            _targetRegion.x = 0;
            _targetRegion.y = 0;
            _targetRegion.width = Width;
            _targetRegion.height = Height;

            _innerSourceRegion = new Rect(_sourceRegion.xMin + _marginLeft,
                _sourceRegion.yMin + _marginTop,
                _sourceRegion.width - _marginLeft - _marginRight,
                _sourceRegion.height - _marginTop - _marginBottom);
            _innerTargetRegion = new Rect(_targetRegion.xMin + _marginLeft,
                _targetRegion.yMin + _marginTop,
                _targetRegion.width - _marginLeft - _marginRight,
                _targetRegion.height - _marginTop - _marginBottom);
        }

        /// <summary>
        /// Size changes rebuild the geometry but, unlike the other setters, do not call
        /// `UpdateProperties`.
        /// </summary>
        public override int Width
        {
            set
            {
                base.Width = value;
                UpdateRegions();
                RebuildMesh();
            }
        }

        public override int Height
        {
            set
            {
                base.Height = value;
                UpdateRegions();
                RebuildMesh();
            }
        }

        public Rect SourceRegion
        {
            get
            {
                return _sourceRegion;
            }
            set
            {
                if (_sourceRegion != value)
                {
                    _sourceRegion = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// A new texture needs a new material as well as new UVs, which depend on the atlas size,
        /// so both are rebuilt.
        /// </summary>
        public Texture TextureAtlas
        {
            get
            {
                return _textureAtlas;
            }
            set
            {
                if (_textureAtlas != value)
                {
                    _textureAtlas = value;
                    Rebuild();
                    UpdateProperties();
                }
            }
        }

        public override Color Color
        {
            get
            {
                return _color;
            }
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

        public float Saturation
        {
            get
            {
                return _saturation;
            }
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

        private void ValidateSourceRegion()
        {
            if (_textureAtlas != null && _sourceRegion.width * _sourceRegion.height == 0)
            {
                _sourceRegion.x = 0;
                _sourceRegion.y = 0;
                _sourceRegion.width = _textureAtlas.width;
                _sourceRegion.height = _textureAtlas.height;
                UpdateRegions();
                RebuildMesh();
                UpdateProperties();
            }
        }

        private void Rebuild()
        {
            RebuildMaterial();
            RebuildMesh();
        }

        private void RebuildMaterial()
        {
            RebuildMaterial(_textureAtlas, _color, _saturation);
        }

        /// <summary>
        /// A fresh material is created on the "GUI/Sprite" shader each time. It carries the
        /// texture, the tint colour and the `_Saturation` value.
        /// </summary>
        private void RebuildMaterial(Texture texture, Color color, float saturation)
        {
            _material = new Material(Shader.Find("GUI/Sprite"));
            _material.mainTexture = texture;
            _material.color = color;
            _material.SetFloat("_Saturation", saturation);
        }

        protected override void DestroyResouces(ResourceManager resources)
        {
            MonoBehaviour.DestroyImmediate(_material);
            _material = null;
            _mesh.Clear();
        }

        private void RebuildMesh()
        {
            // A zero or negative size leaves the previous mesh as it was.
            if (Width > 0 && Height > 0)
            {
                // UVs are normalised by the atlas size. Without an atlas, the source region's own
                // size is used instead.
                float texWidth = _textureAtlas != null ? _textureAtlas.width : _sourceRegion.width;
                float texHeight = _textureAtlas != null ? _textureAtlas.height : _sourceRegion.height;

                // Positions are normalised to 0..1 of the element size. For a width of 200 with
                // left and right margins of 8, `posX` is {0, 0.04, 0.96, 1}. For a 64-pixel atlas
                // and source (0,0,64,64), `u` is {0, 0.125, 0.875, 1}.
                float[] posX = { _targetRegion.xMin / Width, _innerTargetRegion.xMin / Width, _innerTargetRegion.xMax / Width, _targetRegion.xMax / Width };
                float[] posY = { _targetRegion.yMin / Height, _innerTargetRegion.yMin / Height, _innerTargetRegion.yMax / Height, _targetRegion.yMax / Height };
                float[] u = { _sourceRegion.xMin / texWidth, _innerSourceRegion.xMin / texWidth, _innerSourceRegion.xMax / texWidth, _sourceRegion.xMax / texWidth };
                float[] v = { _sourceRegion.yMin / texHeight, _innerSourceRegion.yMin / texHeight, _innerSourceRegion.yMax / texHeight, _sourceRegion.yMax / texHeight };

                var verts = new List<Vector2>(16);
                var rawVerts = new List<Vector3>(16);
                var colors = new List<Color>(16);
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        // Y is negated so rows run downward. V is flipped because Rect y grows
                        // downward, while Unity's texture v grows upward.
                        rawVerts.Add(new Vector3(posX[x], -posY[y]));
                        verts.Add(new Vector2(u[x], 1 - v[y]));
                        colors.Add(new Color(1, 1, 1));
                    }
                }

                // Vertex index = 4 × row + column. Each of the nine cells becomes two triangles:
                // (idx, idx+1, idx+5) and (idx, idx+5, idx+4), where +4 is the vertex below and +5
                // the one diagonally below-right. For the cell in row 1, column 2, idx = 6, giving
                // (6,7,11) and (6,11,10).
                var indices = new List<int>(6 * 9);
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        int idx = 4 * i + j;
                        indices.Add(idx);
                        indices.Add(idx + 1);
                        indices.Add(idx + 5);

                        indices.Add(idx);
                        indices.Add(idx + 5);
                        indices.Add(idx + 4);
                    }
                }

                // The mesh is cleared before the new arrays are assigned, so the old triangle list
                // is dropped before vertices are replaced.
                _mesh.Clear();
                _mesh.vertices = rawVerts.ToArray();
                _mesh.colors = colors.ToArray();
                _mesh.uv = verts.ToArray();
                _mesh.triangles = indices.ToArray();
                // Bounds are recomputed because the vertex positions changed.
                _mesh.RecalculateBounds();
            }
        }
    }
}
