/*
 * Label properties plus a button's colours; push and pull copy the array reference, so the
 * property set and the button share one array.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    internal class LabelButtonProperties : LabelProperties
    {
        public Color[] Colors;

        public LabelButton LabelButton { get { return Target as LabelButton; } }

        protected override void OnPush()
        {
            base.OnPush();
            LabelButton.Colors = Colors;
        }

        protected override void OnPull()
        {
            base.OnPull();
            Colors = LabelButton.Colors;
        }
    }
}
