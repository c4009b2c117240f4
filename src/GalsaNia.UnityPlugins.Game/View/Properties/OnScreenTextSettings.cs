/*
 * Asset with the default font size, a maximum width and the list of text styles for on-screen
 * text.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties {
    public class OnScreenTextSettings : ScriptableObject {
        public int DefaultFontSize = 24;
        public float MaxWidth = 0.5f;

        public List<TextStyle> Styles = new List<TextStyle>();
    }
}
