/*
 * Builds a tablet text input button whenever a TextInputButton is requested outside the editor and
 * the Windows player; every other request goes straight to GuiElementFactory.
 */
using System;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI.Tablets;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets
{
	public class TabletsGuiElementFactory : GuiElementFactory
	{
		public TabletsGuiElementFactory( AbstractGameApplication application ) : base( application )
		{}

		protected override T Create<T> (string name, AbstractGuiElement parent, bool includeProps)
		{
			if( typeof(T) == typeof( TextInputButton ) && ( !UnityEngine.Application.isEditor && UnityEngine.Application.platform != RuntimePlatform.WindowsPlayer )) {
				return (AbstractGuiElement)base.Create<TabletsTextInputButton>( name, parent, includeProps ) as T;
			}
			return base.Create<T> (name, parent, includeProps);
		}
		/// <summary>
		/// The tablet type resolves to TextInputButton's properties class, so both buttons read the
		/// same kind of properties asset.
		/// </summary>
		protected override Type GetPropertiesType (Type type)
		{
			if( type == typeof( TabletsTextInputButton ) ) {
				return base.GetPropertiesType( typeof(TextInputButton) );
			}
			return base.GetPropertiesType (type);
		}
	}
}
