/*
 * Lays out a rectangle relative to its parent's screen rectangle and runs named groups of effects
 * on it, such as the "show" and "hide" groups. The origin picks which point of this rectangle X
 * and Y name, and the anchor picks which point of the parent rectangle they are measured from.
 * Effects are added per group, started and cancelled as a group, and advanced from Update before
 * the children. OnEffectDone reports each started group once none of its effects is still active.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using System.Linq;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.GUI
{

	public class Container : AbstractGuiElement
	{
		public enum HorizontalAlignment
		{
			Left,
			Center,
			Right
		}

		public enum VerticalAlignment
		{
			Top,
			Center,
			Bottom
		}

		public Container (string name) : base (name)
		{
		}

		#region position and size
		private int _x, _y,_width, _height;
		private VerticalAlignment _vOrigin, _vAnchor;
		private HorizontalAlignment _hOrigin, _hAnchor;

		public virtual int X {get {return _x;} set {_x = value; UpdateProperties();}}
		public virtual int Y {get {return _y;} set {_y = value; UpdateProperties();}}
		public virtual int Width {get {return _width;} set {_width = value; UpdateProperties();}}
		public virtual int Height {get {return _height;} set {_height = value; UpdateProperties();}}
		public VerticalAlignment VOrigin {get {return _vOrigin;} set {_vOrigin = value; UpdateProperties();}}
		public HorizontalAlignment HOrigin {get {return _hOrigin;} set {_hOrigin = value; UpdateProperties();}}
		public VerticalAlignment VAnchor {get {return _vAnchor;} set {_vAnchor = value; UpdateProperties();}}
		public HorizontalAlignment HAnchor {get {return _hAnchor;} set {_hAnchor = value; UpdateProperties();}}

		/// <summary>
		/// Groups found finished during one update, filled and emptied within UpdateEffect.
		/// </summary>
		private List<string> _doneEffects = new List<string>();

		/// <summary>
		/// Unlike ScreenRect, these read Parent.ScreenRect directly and so need a parent.
		/// </summary>
		public Vector2 ScreenTopLeft { get { return CalcScreenTopLeft(Parent.ScreenRect); } }
		public Vector2 ScreenBottomRight { get { return CalcScreenBottomRight(Parent.ScreenRect); } }

		protected Vector2 CalcScreenTopLeft(Rect parentRect)
		{
			var res = new Vector2();
			//put position according to origin
			switch(_hOrigin)
			{
			case HorizontalAlignment.Left:
				res.x = X;
				break;
			case HorizontalAlignment.Center:
				res.x = X - 0.5f * _width;
				break;
			case HorizontalAlignment.Right:
				res.x = X - _width;
				break;
			}
			switch(_vOrigin)
			{
			case VerticalAlignment.Top:
				res.y = Y;
				break;
			case VerticalAlignment.Center:
				res.y = Y - 0.5f * _height;
				break;
			case VerticalAlignment.Bottom:
				res.y = Y - _height;
				break;
			
			}
			
			//put position according anchor point
			switch(_hAnchor)
			{
			case HorizontalAlignment.Left:
				res.x += parentRect.x;
				break;
			case HorizontalAlignment.Center:
				res.x += parentRect.x + 0.5f * parentRect.width;
				break;
			case HorizontalAlignment.Right:
				res.x += parentRect.x + parentRect.width;
				break;
			}
			switch(_vAnchor)
			{
			case VerticalAlignment.Top:
				res.y += parentRect.y + 0f;
				break;
			case VerticalAlignment.Center:
				res.y += parentRect.y + 0.5f * parentRect.height;
				break;
			case VerticalAlignment.Bottom:
				res.y += parentRect.y + parentRect.height;
				break;
			}

			return res;
		}

		protected Vector2 CalcScreenBottomRight(Rect parentRect)
		{
			var res = new Vector2();
			//put position according to origin
			switch(_hOrigin)
			{
			case HorizontalAlignment.Left:
				res.x = X + _width;
				break;
			case HorizontalAlignment.Center:
				res.x = X + 0.5f * _width;
				break;
			case HorizontalAlignment.Right:
				res.x = X;
				break;
			}
			switch(_vOrigin)
			{
			case VerticalAlignment.Top:
				res.y = Y + _height;
				break;
			case VerticalAlignment.Center:
				res.y = Y + 0.5f * _height;
				break;
			case VerticalAlignment.Bottom:
				res.y = Y;
				break;
			}
			
			//put position according anchor point
			switch(_hAnchor)
			{
			case HorizontalAlignment.Left:
				res.x += parentRect.x;
				break;
			case HorizontalAlignment.Center:
				res.x += parentRect.x + 0.5f * parentRect.width;
				break;
			case HorizontalAlignment.Right:
				res.x += parentRect.x + parentRect.width;
				break;
			}
			switch(_vAnchor)
			{
			case VerticalAlignment.Top:
				res.y += parentRect.y;
				break;
			case VerticalAlignment.Center:
				res.y += parentRect.y + 0.5f * parentRect.height;
				break;
			case VerticalAlignment.Bottom:
				res.y += parentRect.y + parentRect.height;
				break;
			}

			return res;
		}

		public override Rect ScreenRect
		{
			get
			{
				// A root container is laid out against an empty rectangle at 0,0, so every anchor
				// collapses to its own X and Y.
				Rect parentRect = Parent == null ? new Rect() : Parent.ScreenRect;

				Vector2 topLeft = CalcScreenTopLeft(parentRect);
				Vector2 bottomRight = CalcScreenBottomRight(parentRect);

				return new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
			}
		}
		#endregion

		#region effects
		/// <summary>
		/// Scratch list reused for each group in UpdateEffect and cleared after it.
		/// </summary>
		private List<GalsaNia.UnityPlugins.Game.GUI.Effects.AbstractEffect> _activeEffects = new List<GalsaNia.UnityPlugins.Game.GUI.Effects.AbstractEffect>();
		/// <summary>
		/// Started groups not yet finished or cancelled. Every name here also has an entry in
		/// _effects, which IsBlocking and CancelEffect index without checking.
		/// </summary>
		private List<string> _activeEffectGroups = new List<string>();
		private Dictionary<string, List<GalsaNia.UnityPlugins.Game.GUI.Effects.AbstractEffect>> _effects = new Dictionary<string, List<GalsaNia.UnityPlugins.Game.GUI.Effects.AbstractEffect>>();

		public EventUtil<EventHandler<ItemEventArgs<string>>> OnEffectDone = new EventUtil<EventHandler<ItemEventArgs<string>>>();

		public virtual void Show(bool children = false)
		{
			// Cancelling "hide" first stops a running hide without raising OnEffectDone. Only
			// Container children are recursed into.
			CancelEffect("hide");
			StartEffect("show");

			if(children)
			{
				foreach(var c in Children)
				{
					if(c is Container)
						(c as Container).Show(children);
				}
			}
		}

		public virtual void Hide(bool children = false)
		{
			CancelEffect("show");
			StartEffect("hide");

			if(children)
			{
				foreach(var c in Children)
				{
					if(c is Container)
						(c as Container).Hide(children);
				}
			}
		}

		public override void Update(float deltaTime)
		{
			UpdateEffect(deltaTime);
			base.Update(deltaTime);
		}

		private void UpdateEffect(float deltaTime)
		{
			// Finished groups are passed to EffectDone after the loop, because EffectDone removes
			// them from _activeEffectGroups, and changing a List during foreach over it throws. A
			// group counts as finished on the first update in which none of its effects reports
			// IsActive. This includes a group emptied by RemoveEffectFromGroup.
			foreach(string group in _activeEffectGroups)
			{
				if(_effects.ContainsKey(group))
				{
					foreach(var effect in _effects[group])
					{
						if(effect.IsActive())
						{
							_activeEffects.Add(effect);
						}
					}
					if(_activeEffects.Count > 0)
					{
						for(int i = 0; i < _activeEffects.Count; i++)
							_activeEffects[i].Update(deltaTime);
					}
					else
						_doneEffects.Add(group);
					_activeEffects.Clear();
				}
			}
			if(_doneEffects.Count > 0)
				_doneEffects.ForEach(effect => EffectDone(effect));
			_doneEffects.Clear();
		}

		protected bool IsHiding()
		{
			return _activeEffectGroups.Contains("hide");
		}

		public void CancelEffect(string group)
		{
			// A cancelled group leaves the active set without going through EffectDone, so
			// OnEffectDone does not fire for it.
			if(_activeEffectGroups.Contains(group))
			{
				_effects[group].ForEach(effect => effect.Cancel());
				_activeEffectGroups.Remove(group);
			}
		}

		public void StartEffect(string group)
		{
			// Starting a running group does nothing, so it is not restarted. A group with no
			// effects goes straight to EffectDone. Since it was never active, the base EffectDone
			// raises nothing, but an override still runs.
			if(!_activeEffectGroups.Contains(group))
			{
				if(_effects.ContainsKey(group))
				{
					_effects[group].ForEach(effect => effect.Start());
					_activeEffectGroups.Add(group);
				}
				else
					EffectDone(group);
			}
		}

		protected virtual void EffectDone(string group)
		{
			// Only an active group fires OnEffectDone, and it fires once because the group is
			// removed first.
			if(_activeEffectGroups.Contains(group))
			{
				_activeEffectGroups.Remove(group);
				OnEffectDone.Invoke(this, new ItemEventArgs<string>(group));
			}
		}

		public void AddEffect(string group, AbstractEffect effect)
		{
			// An effect without a target is bound to this container, while one aimed elsewhere
			// keeps its target. Adding the same effect twice lists it twice.
			if(effect.Target == null)
				effect.Target = this;
			if(!_effects.ContainsKey(group))
				_effects.Add(group, new List<AbstractEffect>());

			_effects[group].Add(effect);
		}

		public void RemoveEffectGroup(string group)
		{
			if(_effects.ContainsKey(group))
			{
				if(_activeEffectGroups.Contains(group))
				{
					foreach(var effect in _effects[group])
						effect.Cancel();
					_activeEffectGroups.Remove(group);
				}
				_effects.Remove(group);
			}
		}

		public void AddShowEffect(AbstractEffect effect)
		{
			AddEffect("show", effect);
		}

		public void AddHideEffect(AbstractEffect effect)
		{
			AddEffect("hide", effect);
		}

		public override bool IsBlocking()
		{
			// A blocking effect in any running group makes the container blocking even when no
			// child is.
			foreach(var group in _activeEffectGroups)
				foreach(var effect in _effects[group])
					if(effect.IsBlocking())
						return true;
			return base.IsBlocking();
		}
        #endregion

        internal void RemoveEffectFromGroup(EaseEaseEffect effect, string group)
		{
			if(_effects.ContainsKey(group))
			{
				if(_activeEffectGroups.Contains(group))
				{
					// The effect is cancelled only if its group is running. The group stays
					// registered, and stays active even if its list becomes empty.
					effect.Cancel();
				}
				_effects[group].Remove(effect);
			}
		}
	}
}
