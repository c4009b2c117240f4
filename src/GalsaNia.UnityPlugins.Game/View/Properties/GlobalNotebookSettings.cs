/*
 * Holds notebook display settings as a ScriptableObject asset: fonts and materials for headlines
 * and paragraphs, label colors, ambient light and page render texture options.
 */
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalNotebookSettings : ScriptableObject
    {
        public CCFont HeadlineFont;
        public Material HeadlineMaterial;

        public CCFont ParagraphFont;
        public Material ParagraphMaterial;
        
        public Color LabelDefaultColor = Color.white;
        public Color LabelHoverColor = Color.green;
        public Color PageLabelDefaultColor = Color.black;
        public Color PageLabelHoverColor = Color.blue;
        /// <summary>
        /// Takes the ambient light in effect when the object is created, not a fixed color.
        /// </summary>
        public Color AmbientLight = RenderSettings.ambientLight;

        public int PageTextureDepth = 32;
        public RenderTextureFormat PageTextureFormat = RenderTextureFormat.Default;
    }
}
