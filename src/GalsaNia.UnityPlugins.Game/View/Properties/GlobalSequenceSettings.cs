/*
 * ScriptableObject asset types for shared text styling: one sets the default material, font and
 * size for sequence text. The other sets menu fonts, sizes, spacing, borders, button textures,
 * colour sets and optional in-game background blur.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalSequenceSettings : ScriptableObject
    {
        public Material DefaultTextMaterial = null;
        public DrateVik.TextBox.CCFont DefaultTextFont = null;
        public int FontSize = 24;
    }

    public class GlobalMenuSettings : ScriptableObject
    {
        public Material DefaultTextMaterial = null;
        public DrateVik.TextBox.CCFont DefaultTextFont = null;
        public Material LabelTextMaterial = null;
        public DrateVik.TextBox.CCFont LabelTextFont = null;
        public int MainFontSize = 26;
        public float MainKerningOffset = 0;
        public int MainLineSpacing = 30;
        public int SubFontSize = 20;
        public float SubKerningOffset = 0;
        public int SubHBorder = 20;
        public int SubVBorder = 5;
        public Texture SubButtonLeft = null;
        public Texture SubButtonRight = null;
        /// <summary>
        /// Both colour arrays start out with four default entries.
        /// </summary>
        public Color[] Colors = new Color[4];
        public Color[] BorderColors = new Color[4];

        public bool IngameBackgroundBlur = false;
        public int IngameBackgroundBlurIterations = 2;
        public float IngameBackgroundBlurSpread = 0.05f;
    }
}
