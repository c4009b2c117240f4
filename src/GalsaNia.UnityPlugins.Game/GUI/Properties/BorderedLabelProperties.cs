/*
 * Adds the border colour to the label property sync, copied after the base label fields in both
 * directions; Target must be a BorderedLabel.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class BorderedLabelProperties : LabelProperties
    {
        public Color BorderColor = Color.black;

		public BorderedLabel BorderedLabel { get {return (Target as BorderedLabel);}}

        protected override void OnPull()
        {
            base.OnPull();
			this.BorderColor = this.BorderedLabel.BorderColor;

        }

        protected override void OnPush()
        {
            base.OnPush();
			this.BorderedLabel.BorderColor = this.BorderColor;

        }
	}
}
