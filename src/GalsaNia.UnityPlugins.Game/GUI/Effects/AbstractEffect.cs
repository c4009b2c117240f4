using System;
using System.Reflection;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
	/// <summary>
	/// An effect usable with the gui system.
	/// </summary>
	public abstract class AbstractEffect
	{
		#region Properties
		
		/// <summary>
		/// When set and the target is a gui element, SetValue also writes the property on every
		/// descendant.
		/// </summary>
		public bool UpdateChildren
		{
			get;
			set;
		}
		
		public object Target
		{
			get{ return _target; }
			set{ _target = value; }
		}
		
			private object _target = null;
			private string _propertyName = null;
		
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// The property name is not checked here; it is resolved by name on every GetValue/SetValue
		/// call, and an unknown name makes both do nothing.
		/// </summary>
		public AbstractEffect(object target, string property)
		{
			_target = target;
			_propertyName = property;
		}
		
		#endregion
		
		#region Abstract
		
		/// <summary>
		/// Update the effect.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public abstract void Update(float deltaTime);

		/// <summary>
		/// Start this effect.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Cancel this effect.
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// Determines whether this instance is active.
		/// </summary>
		/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
		public abstract bool IsActive();

		/// <summary>
		/// Determines whether this instance is blocking.
		/// </summary>
		/// <returns><c>true</c> if this instance is blocking; otherwise, <c>false</c>.</returns>
		public abstract bool IsBlocking();
		
		#endregion

		#region Helpers
		
		/// <summary>
		/// Gets the property value on the target object.
		/// </summary>
		/// <returns>The value.</returns>
		protected virtual object GetValue()
		{
			// Returns null when the property is missing or has no getter, so callers cannot tell
			// that apart from a stored null.
			PropertyInfo f = _target.GetType().GetProperty(_propertyName);
			if (f != null && f.CanRead)
				return f.GetValue(_target, null);
			return null;
			
		}
		
		/// <summary>
		/// Sets the property value on the target object.
		/// </summary>
		/// <param name="value">Value.</param>
		protected void SetValue(object value)
		{
			SetValue(_target, value);
		}
		
		/// <summary>
		/// Sets the property value on the passed target object
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="value">Value.</param>
		protected virtual void SetValue(object target, object value)
		{
			// The target is a parameter so the child recursion can reuse the same property name on
			// other objects.
			PropertyInfo f = target.GetType().GetProperty(_propertyName);
			
			if(f!=null && f.CanWrite)
			{
				if (f.PropertyType.GetType() != value.GetType())
				{
					// Convert.ChangeType needs value to implement IConvertible and throws
					// otherwise; value must also be non-null for the GetType call above.
					object changed = Convert.ChangeType(value, f.PropertyType);
					f.SetValue(target, changed, null);
				}
				else
					f.SetValue(target, value, null);
			}
			
			// modify childs
			if (UpdateChildren && _target is AbstractGuiElement)
			{
				AbstractGuiElement element = target as AbstractGuiElement;
				
				// Each nested call repeats the same check, so the value reaches the whole subtree,
				// not just direct children.
				foreach (AbstractGuiElement child in element.Children)
				{
					SetValue(child, value);
				}

			}
		}
		#endregion
	}
}
