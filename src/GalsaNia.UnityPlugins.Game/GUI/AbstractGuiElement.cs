/*
 * Keeps a tree of GUI elements. Each node holds a child list and a parent link, and the Parent
 * setter and AddChild/RemoveChild call into each other so both sides stay in step whichever one
 * the caller uses. Update, Draw, IsBlocking, Pick and Destroy recurse down the tree, while Owner
 * walks up it.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public abstract class AbstractGuiElement
	{
		// disable this to suppress warnings about this field not being set (playschool, iOS)
		#pragma warning disable 169
		protected IGuiSystem _owner;
		#pragma warning restore 169

		private AbstractGuiElement _parent;
		private bool _autoUpdateProperties = true;
		protected string _name;
		private List<AbstractGuiElement> _children = new List<AbstractGuiElement>();

		public IGuiProperties Properties;

		public AbstractGuiElement(string name, IGuiSystem owner)
		{
			_name = name;
			_owner = owner;
		}

		public AbstractGuiElement(string name)
		{
			_name = name;
			_owner = null;
		}

		public IGuiSystem Owner
		{
			get
			{
				// An element with no owner of its own uses its parent's, so one owner set on a
				// root serves the whole subtree. The result is null when no ancestor has an owner.
				if (_owner != null)
					return _owner;
				else if (_parent != null)
					return _parent.Owner;
				else
					return null;
			}
			set
			{
				_owner = value;
			}
		}

		public string Name 
		{
			get {return _name;}
		}

		internal bool UpdatePropertiesOnChange
		{
			get { return _autoUpdateProperties; }
			set { _autoUpdateProperties = value; }
		}

		protected void UpdateProperties()
		{
			// Pull runs only when a Properties object is attached and auto-update has not been
			// switched off through UpdatePropertiesOnChange.
			if(Properties != null && _autoUpdateProperties)
				Properties.Pull();
		}

		//could not ensure complete correctness on methods called by user
		//	examples: you get all children before you remove children, you get all children after adding or subtracting children
		//	the correctness is always guaragueed between frames

		public IEnumerable<AbstractGuiElement> Children { get {return _children;} }

		public virtual AbstractGuiElement Parent
		{
			get{return _parent;}

			set
			{
				// Setting p on a parentless element calls p.AddChild, which lists it and sets
				// Parent = p again. That nested call still sees a null _parent, so it re-enters
				// AddChild, finds the child listed and returns. Only then is _parent stored.
				if (_parent != value)
				{
					if(_parent != null)
						_parent.RemoveChild(this);

					if(value != null)
						value.AddChild(this);

					_parent = value;
				}
			}
		}

		public virtual void AddChild(AbstractGuiElement child)
		{
			// This Contains check ends the mutual recursion with the Parent setter and keeps
			// duplicates out of the list.
			if(!_children.Contains(child))
			{
				_children.Add(child);
				child.Parent = this;
			}
		}

		public virtual void RemoveChild(AbstractGuiElement child)
		{
			if(_children.Contains(child))
			{
				_children.Remove(child);
				child.Parent = null;
			}
		}

		public virtual IEnumerable<T> Pick<T>(Vector2 screenPosition) where T : Drawable
		{
			// Iterates a snapshot, because results are yielded lazily and the child list may
			// change while the caller is still enumerating.
			foreach(AbstractGuiElement child in _children.ToList())
			{
				foreach(T pickedChild in child.Pick<T>(screenPosition))
				{
					yield return pickedChild;
				}
			}
		}

		public Vector2 ScreenPos
		{
			get
			{
				Rect screenRect = ScreenRect;
				return new Vector2(screenRect.x + 0.5f * screenRect.width, screenRect.y + 0.5f * screenRect.height);
			}
		}

		public abstract Rect ScreenRect { get; }

		//override to allow non rect drawables (like pieChart segments)
		public virtual bool Contains(Vector2 screenPos)
		{
			bool isContained = ScreenRect.Contains(screenPos);
			return isContained;
		}

		public virtual void Init() {}

		public virtual bool IsBlocking()
		{
			foreach(AbstractGuiElement child in _children)
				if(child.IsBlocking())
					return true;
			return false;
		}

		public virtual void Destroy(ResourceManager resources)
		{
			Parent = null;
			// Each child's Destroy sets its Parent to null, which removes it from this list, so
			// the loop must walk a copy.
			foreach(AbstractGuiElement child in _children.ToList())
				child.Destroy(resources);
			DestroyResouces(resources);
		}

		protected virtual void DestroyResouces (ResourceManager resources) 
		{
			// release resource, will be overriden by child
		}

		public virtual void Update(float dt)
		{
			foreach(AbstractGuiElement child in _children)
				child.Update(dt);
		}

		public virtual void Draw(IGuiRenderTarget target)
		{
			foreach(AbstractGuiElement child in _children)
				child.Draw(target);
		}
	}
}
