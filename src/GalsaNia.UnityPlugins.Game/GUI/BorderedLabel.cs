namespace GalsaNia.UnityPlugins.Game.GUI
{
    using UnityEngine;
    using GalsaNia.UnityPlugins.Game.Util;
    using DrateVik.TextBox;

    /// <summary>
    /// Label element for GUI.
    /// </summary>
    class BorderedLabel : Label
    {
        private Color _borderColor = Color.black;
        
        public BorderedLabel(string name) : base(name)
        {
        }

        public BorderedLabel(string name, CCFont font, Material material) : base(name, font, material) { }

        // /////////////////////////////////////
        // Public methods / properties
        // /////////////////////////////////////

        /// <summary>
        /// Sets the color of the label.
        /// </summary>
        public override Color Color
        {
            set
            {
                // The border takes the label's alpha but keeps its own RGB, so the outline fades
                // with the text, e.g. alpha 0.5 gives a black border at 0.5.
                this.BorderColor = this.BorderColor.ChangeAlpha(value.a);
                base.Color = value;
            }
        }
        
        /// <summary>
        /// Gets/Sets the border color of the label.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }

            set
            {
                _borderColor = value;
                // Without a material the colour is only stored; it goes to the shader's
                // "_OutlineColor" only when a material exists.
                if (_material != null)
                {
                    _material.SetColor("_OutlineColor", value);
                }
            }
        }
    }
}
