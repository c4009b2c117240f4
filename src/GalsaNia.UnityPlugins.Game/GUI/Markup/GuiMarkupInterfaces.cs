/*
 * Supplies markup with text styles by name, Unity objects by id and type, and handlers for picked
 * and clicked events.
 */
using GalsaNia.Game.Core.Util.EventArguments;
using UnityEngine;

using System;

namespace GalsaNia.UnityPlugins.Game.GUI.Markup
{
	public interface IGuiMarkupResourceProvider
	{
		TextStyle GetTextStyle(string styleName);
		T GetResource<T>(string id) where T : UnityEngine.Object;
        System.EventHandler<ItemEventArgs<bool>> GetPickedEventHandeler();
        System.EventHandler GetClickedEventHandeler();
	}
}
