/*
 * Mirrors a label's text, localisation key, font, colours, spacing, picking bounds and word
 * wrapping as public fields. OnPush writes them to the target label after the base drawable
 * properties are pushed, and OnPull reads them back in the same way.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class LabelProperties : DrawableProperties
    {
        /// <summary>
        /// These defaults apply until OnPull copies the label's own values over them.
        /// </summary>
        public string Text = "TestCaSe";
        public string LocaKey = null;
        public string FontName = "default";
        public int FontSize = 12;
        public int LineSpacing = -1;
        public float Spacing = 0.0f;
        public Color TextColor = new Color(1.0f, 1.0f, 1.0f);
        public Color HighTextColor = new Color(1.0f, 1.0f, 1.0f);
        public bool FadeColor = false;
        public Vector2 PickingBoundsScale = new Vector2(1.0f, 1.0f);
        public GlyphMesh.WrapMode WordWrapMode = GlyphMesh.WrapMode.Classic;
        public int WordWrapWidth = 0;

		/// <summary>
		/// Target must be a Label; otherwise the cast gives null and OnPush and OnPull throw when
		/// they access it.
		/// </summary>
		public Label Label { get { return (Target as Label); } }

        protected override void OnPush()
        {
            base.OnPush();
            this.Label.FontSize     = this.FontSize;
            this.Label.Spacing      = this.Spacing;
            this.Label.Text         = this.Text;
            this.Label.LocaKey      = LocaKey;
            this.Label.Color        = this.TextColor;
            this.Label.HighColor    = this.HighTextColor;
            this.Label.FontName     = this.FontName;
            this.Label.LineSpacing = this.LineSpacing;
            this.Label.PickingBoundsScale = this.PickingBoundsScale;
            this.Label.WordWrapMode = this.WordWrapMode;
            this.Label.WordWrapWidth = this.WordWrapWidth;

        }

        /// <summary>
        /// Reads back the same eleven values that OnPush writes, so a push followed by a pull
        /// leaves the fields as they were, unless the label changes a value when it is assigned.
        /// </summary>
        protected override void OnPull()
        {
            base.OnPull();
            this.FontSize           = this.Label.FontSize;
            this.Spacing            = this.Label.Spacing;
            this.Text               = this.Label.Text;
            this.LocaKey            = this.Label.LocaKey;
            this.TextColor          = this.Label.Color;
            this.HighTextColor      = this.Label.HighColor;
            this.FontName           = this.Label.FontName;
            this.LineSpacing        = this.Label.LineSpacing;
            this.PickingBoundsScale = this.Label.PickingBoundsScale;
            this.WordWrapMode       = this.Label.WordWrapMode;
            this.WordWrapWidth      = this.Label.WordWrapWidth;
        }

	}
}
