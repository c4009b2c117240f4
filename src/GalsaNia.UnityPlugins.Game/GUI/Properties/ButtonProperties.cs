/*
 * Mirrors editable button settings to and from the Button target. OnPush runs the sprite-level
 * push, then copies size, tooltip, localisation key and state names onto the button; OnPull reads
 * them back.
 */
using GalsaNia.UnityPlugins.Game.Image;
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class ButtonProperties : GuiSpriteProperties
    {
        public Button Button { get { return Target as Button; } }

        public Vector2 DefaultSize = new Vector2();
        public String ToolTip = null;
        public String ToolTipLocaKey = null;

        public TextAsset TxaData = null;
        
        public string[] StateNames = null;

        protected override void OnPush()
        {
            base.OnPush();

            Button.DefaultSize = DefaultSize;
            Button.ToolTip = ToolTip;
            Button.ToolTipLocaKey = ToolTipLocaKey;
            Button.StateNames = StateNames;

            // An atlas is built only when none exists and both the inherited Texture and TxaData
            // are set. A texture that is not a Texture2D is passed as null.
            if (Button.ImageAtlas == null && Texture != null && TxaData != null)
                Button.ImageAtlas = new ImageAtlas(Texture as UnityEngine.Texture2D, TxaData.bytes);
        }

        protected override void OnPull()
        {
            base.OnPull();

            DefaultSize = Button.DefaultSize;
            ToolTip = Button.ToolTip;
            ToolTipLocaKey = Button.ToolTipLocaKey;
            StateNames = Button.StateNames;
        }
    }
}
