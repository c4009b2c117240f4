namespace GalsaNia.UnityPlugins.Game.GUI
{
    using System;
    using UnityEngine;

    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using GalsaNia.UnityPlugins.Game.Util;

    using DrateVik.TextBox;

    /// <summary>
    /// Label element for GUI.
    /// </summary>
    public class Label : Drawable, ILocalizable
    {
        /// <summary>
        /// Scale applied to the picking bounds around their center.
        /// </summary>
        public Vector2 PickingBoundsScale = new Vector2(1f, 1f);

        /// <summary>
        /// Owned by this label. Both are destroyed in DestroyResouces and set to null there.
        /// </summary>
        protected GlyphMesh _glyphMesh;
        protected Material _material;

        /// <summary>
        /// Mesh-space bounds of the text in unscaled glyph units. They are passed to the render
        /// target in Draw.
        /// </summary>
        private Bounds _bounds;

        /// <summary>
        /// A scale to make the text on the GUI fit to the screen requirements.
        /// The orginial text is not scaled since it looks weird or uses too much memory.
        /// The scale is calculated based on the screen size and the original font size.
        /// </summary>
        public float Scale
        {
            // Converts glyph units to pixels: font size 24 on a font with baseline 12 gives 2. The
            // glyph mesh must have a font.
            get
            {
                return (float)_fontSize / _glyphMesh.Font.baseline;
            }
        }

        /// <summary>
        /// The line height in pixels.
        /// </summary>
        public float LineHeight
        {
            get
            {
                return _glyphMesh.LineHeight;
            }
        }

        /// <summary>
        /// Get the CCFont used by the label.
        /// </summary>
        public CCFont Font
        {
            get
            {
                return this._glyphMesh.Font;
            }
        }
        
        private float _maxFontHeight = 0.0f;
        
        /// <summary>
        /// Keeps the largest height minus yOffset over every ASCII and other glyph. RecalculateSize
        /// uses it as the line height when LineSpacing is not positive.
        /// </summary>
        private void CalculateMaxFontHeight(CCFont font)
        {
            foreach (CCFont.Char currentChar in font.asciiChars)
            {
                _maxFontHeight = Math.Max(_maxFontHeight, currentChar.height - currentChar.yOffset);
            }
            foreach (CCFont.Char currentChar in font.otherChars)
            {
                _maxFontHeight = Math.Max(_maxFontHeight, currentChar.height - currentChar.yOffset);
            }
        }

        private int _lineSpacing = -1;

        /// <summary>
        /// Gets/Sets the line spacing for the label. -1 indicates that the
        /// value comes from the font itself.
        /// </summary>
        public int LineSpacing
        {
            get
            {
                return this._lineSpacing;
            }

            set
            {
                // The value is in pixels. RecalculateSize divides it by the scale, so 30 at scale
                // 2 gives a glyph line height of 15. Any value of zero or less falls back to the
                // font height, not only -1.
                this._lineSpacing = value;
                this.RecalculateSize();
                this.UpdateProperties();
            }
        }
        
        /// <summary>
        /// Gets/Sets the alpha value of the label.
        /// </summary>
        public override float Alpha
        {
            get
            {
                return this.Color.a;
            }

            set
            {
                // HighColor is changed first. Both setters refresh properties, so one Alpha change
                // triggers two updates.
                this.HighColor = this.HighColor.ChangeAlpha(value);
                this.Color = this.Color.ChangeAlpha(value);
            }
        }

        /// <summary>
        /// Gets/Sets the color of the label.
        /// </summary>
        public override Color Color
        {
            get
            {
                return this._glyphMesh.TextColor;
            }

            set
            {
                this._glyphMesh.TextColor = value;
                this.UpdateProperties();
            }
        }

        /// <summary>
        /// Higlihght color of the text.
        /// </summary>
        public Color HighColor
        {
            get
            {
                return this._glyphMesh.HighTextColor;
            }

            set
            {
                this._glyphMesh.HighTextColor = value;
                this.UpdateProperties();
            }
        }

        // /////////////////////////////////////
        // Font specific methods
        // /////////////////////////////////////
        
        protected string _fontName = "";
        /// <summary>
        /// Gets/Sets the name of the font to use.
        /// </summary>
        public string FontName
        {
            get
            {
                return this._fontName;
            }

            set
            {
                // Only a changed name reloads the font. Setting the same name again keeps the
                // current material.
                if (this._fontName != value)
                {
                    this._fontName = value;
                    this.RefreshFont();
                }
            }
        }

        /// <summary>
        /// Reloads the font and gets the material and all font information.
        /// </summary>
        protected void RefreshFont()
        {
            // Without an owner or glyph mesh this does nothing. A name set earlier takes effect
            // only on a later RefreshFont, such as through Localize.
            if (this.Owner != null && _glyphMesh != null)
            {
                GuiFont font = this.Owner.GetFont(_fontName);
                // Copied so that changes to this label's material stay out of the font's shared
                // one.
                _material = new Material(font.Material);
                _glyphMesh.Font = font.TextFont;
                _glyphMesh.Spacing = font.TextSpacing;
                this.RecalculateSize();
                this.UpdateProperties();
            }
        }

        /// <summary>
        /// Gets the font material.
        /// </summary>
        public Material Material
        {
            get
            {
                return _material;
            }
        }

        /// <summary>
        /// Gets/Sets the text to be displayed.
        /// </summary>
        public string Text
        {
            get
            {
                return this._glyphMesh.Text;
            }

            set
            {
                if (this._glyphMesh.Text != value)
                {
                    this._glyphMesh.Text = value;
                    this.RecalculateSize();
                    this.UpdateProperties();
                }
            }
        }
        
        private string _locaKey = null;

        /// <summary>
        /// Key to get a localized text.
        /// </summary>
        public string LocaKey
        {
            get
            {
                return _locaKey;
            }

            set
            {
                if (_locaKey != value)
                {
                    _locaKey = value;
                    Localize();
                }
            }
        }

         /// <summary>
         /// Gets and sets the localized string if a key is set and refreshes the font.
         /// </summary>
        public void Localize()
        {
            // Owner must be set whenever a key is present. The font is refreshed even without a
            // key.
            if (!string.IsNullOrEmpty(_locaKey))
                Text = Owner.Localize(_locaKey);
            RefreshFont();
        }

        private int _maxWordWrap = -1;

        /// <summary>
        /// Gets or sets the word wrap width.
        /// The value -1 indicates that the wordwrap is disabled.
        /// </summary>
        public int WordWrapWidth
        {
            get
            {
                return this._maxWordWrap;
            }

            set
            {
                if (this._maxWordWrap != value)
                {
                    this._maxWordWrap = value;
                    this.RecalculateSize();
                    this.UpdateProperties();
                }
            }
        }

        private GlyphMesh.WrapMode _wrapMode = GlyphMesh.WrapMode.Classic;

        /// <summary>
        /// Gets or sets the word wrapping mode.
        /// </summary>
        public GlyphMesh.WrapMode WordWrapMode
        {
            get
            {
                return this._wrapMode;
            }

            set
            {
                if (this._wrapMode != value)
                {
                    this._wrapMode = value;
                    this.RecalculateSize();
                    this.UpdateProperties();
                }
            }
        }

        private GlyphMesh.ISpecialChunkProvider _chunkProvider = null;

        /// <summary>
        /// Assigns a provider for special char sequences that is either not in the
        /// given set of chars or rendering differently like images.
        /// </summary>
        public GlyphMesh.ISpecialChunkProvider ChunkProvider
        {
            get
            {
                return _chunkProvider;
            }

            set
            {
                if (_chunkProvider != value)
                {
                    _chunkProvider = value;
                    _glyphMesh.SpecialChunkProvider = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        private int _fontSize = 12;
        /// <summary>
        /// Defines the font size.
        /// This is the internal text size that is transformed using the
        /// internal scaling factor to represent the real fontsize using this value.
        /// </summary>
        public int FontSize
        {
            get
            {
                return _fontSize;
            }

            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// The spacing between the letters.
        /// </summary>
        public float Spacing
        {
            get
            {
                return this._glyphMesh.Spacing;
            }
            set
            {
                this._glyphMesh.Spacing = value;
                this.RecalculateSize();
                this.UpdateProperties();
            }
        }


        int _textOffsetX;
        /// <summary>
        /// Position offset for which the entire text should be moved horizontally.
        /// </summary>
        public int TextOffsetX
        {
            get => _textOffsetX;
            set => _textOffsetX = value;
        }

        /// <summary>
        /// Gets the area on the screen which can be used to pick this element.
        /// </summary>
        /// <value>The screen rect.</value>
        public override Rect ScreenRect
        {
            get
            {
                // Without a parent, the position is taken relative to an empty rect at the origin.
                Rect parentRect = Parent == null ? new Rect() : Parent.ScreenRect;

                Vector2 topLeft = CalcScreenTopLeft(parentRect);
                Vector2 bottomRight = CalcScreenBottomRight(parentRect);

                // Picking bounds are scaled around their center: width 100 with scale (1.2, 1)
                // grows by 10 on each side.
                var pivot = (topLeft + bottomRight) / 2f;
                topLeft = pivot + Vector2.Scale(PickingBoundsScale, (topLeft - pivot));
                bottomRight = pivot + Vector2.Scale(PickingBoundsScale, (bottomRight - pivot));

                // TextOffsetX is added to the width only, so the left edge stays put, while Draw
                // shifts both corners.
                return new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x + TextOffsetX, bottomRight.y - topLeft.y);
            }
        }
        
        /// <summary>
        /// Constructor with name.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="text">The text to set.</param>
        public Label(string name, string text) : base(name)
        {
            // There is no font yet, so RecalculateSize does nothing and the size stays unchanged
            // until RefreshFont assigns a font.
            _glyphMesh = new GlyphMesh();
            _glyphMesh.Text = text;
            this.RecalculateSize();
        }

        /// <summary>
        /// Constructor with all data.
        /// </summary>
        /// <param name="name">The name of the instance.</param>
        /// <param name="text">The text to display.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="material">The font's shared material.</param>
        public Label(string name, string text, CCFont font, Material material) : base(name)
        {
            _glyphMesh = new GlyphMesh(font);
            _glyphMesh.Text = text;
            // The shared material is copied. This label owns the copy and destroys it in
            // DestroyResouces.
            _material = new Material(material);
            this.RecalculateSize();
        }

        /// <summary>
        /// Constructor with all data but no text.
        /// </summary>
        /// <param name="name">The name of the instance.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="material">The font's shared material.</param>
        public Label(string name, CCFont font, Material material) : this(name, "Empty", font, material)
        {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="name">The name of the instance.</param>
        public Label(string name) : this(name, "Empty")
        {
        }

        public override void Init()
        {
            base.Init();

            // An unnamed label gets the font called "default", and setting the name refreshes the
            // font.
            if (FontName == "") FontName = "default";
        }

        public override void Draw(IGuiRenderTarget target)
        {
            // Validate runs first so that IsValid reflects the latest text and settings.
            this._glyphMesh.Validate();
            if (this._glyphMesh.IsValid && this.Visible)
            {
                // Both corners are shifted by TextOffsetX, while _bounds stays in glyph units.
                target.Draw(this._glyphMesh.Mesh, _material, ScreenTopLeft + new Vector2(TextOffsetX, 0), ScreenBottomRight + new Vector2(TextOffsetX, 0), _bounds, ZDepth);
            }
            
            // Runs even when the label is hidden or its mesh is invalid.
            base.Draw(target);
        }

        private void RecalculateSize()
        {
            // Nothing is measured until a font exists. Width and Height keep their previous
            // values.
            if (_glyphMesh.Font != null)
            {
                CalculateMaxFontHeight(_glyphMesh.Font);
                float scale = (float)_fontSize / _glyphMesh.Font.baseline;
                // The wrap width is given in pixels and converted to glyph units: 200 at scale 2
                // wraps at 100. Zero or less disables wrapping.
                if (scale > 0f && this._maxWordWrap > 0)
                    this._glyphMesh.WordWrapWidth = _maxWordWrap / scale;
                else
                    this._glyphMesh.WordWrapWidth = -1;
                this._glyphMesh.WordWrap = this._wrapMode;

                if (_lineSpacing > 0)
                    this._glyphMesh.LineHeight = (float)_lineSpacing / scale;
                else
                    _glyphMesh.LineHeight = _maxFontHeight;

                // Bounds stay in glyph units. Width and Height are scaled to pixels and rounded
                // up, so 33.2 units at scale 2 gives 67.
                _bounds = new Bounds(_glyphMesh.Mesh.bounds.center, new Vector3(_glyphMesh.Width, _glyphMesh.Height));
                Height = (int)Math.Ceiling(scale * _glyphMesh.Height);
                Width = (int)Math.Ceiling(scale * _glyphMesh.Width);
            }
        }

        /// <summary>
        /// Replaces the glyph mesh with a fresh one on the same font and carries over the text and
        /// both colors. RecalculateSize then reapplies wrap, wrap mode and line height.
        /// </summary>
        internal void Rebuild()
        {
            string s = _glyphMesh.Text;
            Color c1 = _glyphMesh.TextColor;
            Color c2 = _glyphMesh.HighTextColor;
            _glyphMesh = new GlyphMesh(this.Font);
            _glyphMesh.Text = s;
            _glyphMesh.TextColor = c1;
            _glyphMesh.HighTextColor = c2;
            RecalculateSize();
        }

        /// <summary>
        /// This function must be implemented by any class deriving directly from VComponent.
        /// It is used for the destruction of resources which are referenced by the component.
        /// </summary>
        /// <param name="resources">Resource manager.</param>
        protected override void DestroyResouces(ResourceManager resources)
        {
            // Unity's object check also skips a mesh that was already destroyed.
            if (_glyphMesh != null && _glyphMesh.Mesh)
                GameObject.DestroyImmediate(_glyphMesh.Mesh);
            // After this, members that read _glyphMesh throw, so the label must not be used again.
            _glyphMesh = null;

            if (_material != null)
                GameObject.DestroyImmediate(_material);
            _material = null;
        }
    }
}
