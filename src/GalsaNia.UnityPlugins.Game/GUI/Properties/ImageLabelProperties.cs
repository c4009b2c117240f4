/*
 * Image labels reuse the label property set unchanged.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
	internal class ImageLabelProperties : LabelProperties
	{
	}
}
