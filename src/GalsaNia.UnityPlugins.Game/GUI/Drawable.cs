/*
 * Adds a colour, visibility and pickability flags, a sort order and input events to Container.
 * Pick yields the element itself before its descendants when it passes its own checks. The
 * internal input methods raise their event and report whether the element was clickable.
 * Visibility follows the effects: Show makes the element visible at once, and it turns invisible
 * when its hide group finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.Game.Core.Util.EventArguments;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public abstract class Drawable : Container, IComparable<Drawable>
	{
		public Drawable (string name) : base (name)
		{
		}

		#region color, alpha and zDepth

		public abstract Color Color {get;set;}

		/// <summary>
		/// Alpha is stored in Color, so setting it rewrites Color through the abstract setter.
		/// </summary>
		public virtual float Alpha {get {return Color.a;} set {Color = ColorUtil.ChangeAlpha(Color, value);}}

		#endregion

		#region events

		private bool _visible = true;
		private bool _pickable = true;
		private bool _clickable = true;
		private bool _substantial = true;
		public EventUtil<EventHandler<ItemEventArgs<bool>>> OnPicked = new EventUtil<EventHandler<ItemEventArgs<bool>>>();
		public EventUtil<EventHandler> OnClicked = new EventUtil<EventHandler>();
		public EventUtil<EventHandler> OnLongTouchStarted = new EventUtil<EventHandler>();
		public EventUtil<EventHandler> OnLongTouchEnded = new EventUtil<EventHandler>();

		//hidden elements are no considered for Pick results
		public virtual bool Visible {get{return _visible;} set{_visible = value; UpdateProperties();}}

		//unpickable elements are not considered for IsPicked results
		public virtual bool Pickable {get{return _pickable;} set{_pickable = value; UpdateProperties();}}

		//unclickable elements fire a warning when Clicked
		public virtual bool Clickable {get{return _clickable;} set{_clickable = value;}}

		// insubstantial elements are no considered for IsBlocking results
		public virtual bool Substantial
		{
			get
			{
				// Reads false while a hide group is running, whatever value was set.
				if(IsHiding())
					return false;
				else
					return _substantial;
			} 
			set
			{
				_substantial = value;
			}
		}

		//virtual methods used to activate the respective events, could be used to implement click feedbacks, without touching the gui users code

		private int _zDepth = 0;

		public virtual int ZDepth {
			get {
				return _zDepth;
			}
			set {
				_zDepth = value;
				UpdateProperties();
			}
		}

		public int CompareTo(Drawable other)
		{
			// Orders by ZDepth ascending, then screen centre x descending, then centre y
			// ascending, then Name. Example: at equal depth, centres at x 100 and x 300 give 300 -
			// 100 = 200, so the element at 100 sorts after. A centre difference under 0.5 rounds
			// to 0, so the two elements compare equal without reaching Name.
			if(ZDepth != other.ZDepth)
				return ZDepth - other.ZDepth;
			else if(ScreenRect.center.x != other.ScreenRect.center.x)
				return Mathf.RoundToInt(other.ScreenRect.center.x - ScreenRect.center.x);
			else if(ScreenRect.center.y != other.ScreenRect.center.y)
				return Mathf.RoundToInt(ScreenRect.center.y - other.ScreenRect.center.y);
			else
				return Name.CompareTo(other.Name);
		}

		public override IEnumerable<T> Pick<T>(Vector2 screenPosition)
		{
			// Children are searched even when this element is hidden or unpickable, because the
			// flags exclude only the element itself.
			if(this is T && Visible && Pickable && Contains(screenPosition))
				yield return this as T;
			foreach(T pickedChild in base.Pick<T>(screenPosition))
				yield return pickedChild;
		}

		internal virtual void MouseEnter()
		{
			OnPicked.Invoke(this, new ItemEventArgs<bool>(true));
		}

		internal virtual void MouseLeave()
		{
			OnPicked.Invoke(this, new ItemEventArgs<bool>(false));
		}

		internal virtual bool Click()
		{
			OnClicked.Invoke(this, EventArgs.Empty);
			// OnClicked fires whatever the flag is, and the return value tells the caller whether
			// the element was clickable.
			return _clickable;
		}

		internal virtual bool LongTouchStarted()
		{
			OnLongTouchStarted.Invoke(this, EventArgs.Empty);
			return _clickable;
		}

		internal virtual bool LongTouchEnded()
		{
			OnLongTouchEnded.Invoke(this, EventArgs.Empty);
			return _clickable;
		}

		#endregion

		public override void Show(bool children = false)
		{
			base.Show(children);
			
			// The element becomes visible immediately, not when the show effects finish.
			Visible = true;
		}

		protected override void EffectDone(string effect)
		{
			// Set before base.EffectDone, even when the group was never active. As a result, Hide
			// on a drawable with no hide effects makes it invisible at once.
			if (effect == "hide") {
				Visible = false;
			}
			base.EffectDone(effect);
		}
	}
}
