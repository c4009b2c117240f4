/*
 * Defines an idle animation item that always plays when picked at random, with full chance, no
 * wait and abort allowed, and also copies the abortable field when settings come from another idle
 * item.
 */
using UnityEngine;

namespace  GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems
{
	[System.Serializable]
	public class AutoAnimationIdleItem : AutoAnimationItem
	{
		public override bool RandomPlay
		{
			get 
			{ 
				return true; 
			}
		}

		public override float PlayChance
		{
			get 
			{ 
				return 1.0f; 
			}
		}

		public override float WaitTime
		{
			get 
			{ 
				return 0.0f; 
			}
		}

		public override bool Abortable
		{
			get 
			{ 
				return true; 
			}
		}

		internal override void ApplySettings( AutoAnimationItem item )
		{
			base.ApplySettings( item );
			if (item is AutoAnimationIdleItem)
			{
				AutoAnimationIdleItem idleItem = item as AutoAnimationIdleItem;
				this.abortable = idleItem.abortable;
			}
		}
	}
}
