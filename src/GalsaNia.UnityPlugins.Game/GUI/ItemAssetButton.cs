/*
 * A GUI button that carries an ItemAsset reference. The reference is set through SetItemAsset,
 * read through ItemAsset, and cleared when the button's resources are destroyed.
 */
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util.EventArguments;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class ItemAssetButton : Button, IGuiItemAsset
	{
		private ItemAsset _item = null;

		public ItemAssetButton (string name) : base(name)
		{
		}

		public void SetItemAsset (ItemAsset item)
		{
			_item = item;
		}

		public ItemAsset ItemAsset
		{
			get
			{
				return _item;
			}
		}

		protected override void DestroyResouces (GalsaNia.UnityPlugins.Game.ApplicationComponents.ResourceManager resources)
		{
			base.DestroyResouces (resources);
			_item = null;
		}
	}
}
