/*
 * Asset holding four text colours. TextColors returns them in a new array on each call, in the
 * order default, hover, selected, disabled.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
	/// <summary>
	/// Defines the default look of a Notification view.
	/// </summary>
	public class NotificationSettings: ScriptableObject
	{
		#region inspector shown Variables
		public Color DefaultTextColor;
		public Color HoverTextColor;
		public Color SelectedTextColor;
		public Color DisabledTextColor;
		#endregion
		#region public properties
		public Color[] TextColors{get{return(new Color[]
			{
				DefaultTextColor,
				HoverTextColor,
				SelectedTextColor,
				DisabledTextColor
			});}}
		#endregion
	}
}
