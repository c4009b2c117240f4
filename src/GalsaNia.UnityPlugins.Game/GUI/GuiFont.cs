/*
 * A serializable font entry that pairs a name with a material, a CCFont and text spacing. Name
 * starts out as "Undefined".
 */
using System;
using UnityEngine;
using DrateVik.TextBox;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    [Serializable]
    public class GuiFont
    {
        public string Name = "Undefined";
        public Material Material = null;
        public CCFont TextFont = null;
        public float TextSpacing = 0.0f;
    }
}
