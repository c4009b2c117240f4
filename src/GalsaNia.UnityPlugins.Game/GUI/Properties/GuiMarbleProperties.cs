/*
 * Property set for a marble GUI element; pushing values also makes the marble refresh its shared
 * settings, so Target must be a GuiMarble.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
	internal class GuiMarbleProperties : GuiSpriteProperties
	{
		public GuiMarble Marble { get { return Target as GuiMarble; } }

		protected override void OnPush()
		{
			base.OnPush();
			Marble.UpdateSharedSettings();
		}

		protected override void OnPull()
		{
			base.OnPull();
		}
	}
}
