using System;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public class ContinuousFloat
	{
		/// <summary>
		/// The field is public, and neither direct writes nor Set are clamped to the range.
		/// </summary>
		public float	_value;
		float			_changePerSecond				= 5.0f;
		float			_minValue						= float.MinValue;
		float			_maxValue						= float.MaxValue;

		public ContinuousFloat(float value, float cps = 1.0f)
		{
			_changePerSecond	= cps;
			_value				= value;
		}

		public ContinuousFloat(float value, float cps, float min, float max)
		{
			_changePerSecond	= cps;
			_value				= value;
			_minValue			= min;
			_maxValue			= max;
		}

		public float MinValue { get { return _minValue; } set { _minValue = value; } }
		public float MaxValue { get { return _maxValue; } set { _maxValue = value; } }
		public float ChangePerSecond { get { return _changePerSecond; } set { _changePerSecond = value; } }

		/// <summary>
		/// Immediate jump to the passed value.
		/// </summary>
		/// <param name="value">The value to jump to.</param>
		public void Set(float value)
		{
			_value = value;
		}

		/// <summary>
		/// Changes the value to target value by delta time * change per second.
		/// </summary>
		/// <param name="value">The value to change to.</param>
		/// <param name="deltaTime">The delta time passed by.</param>
		public void Change(float value, float deltaTime)
		{
			Change(value, deltaTime, _changePerSecond);
		}

		/// <summary>
		/// Changes the value to target value by delta time * change per second.
		/// </summary>
		/// <param name="value">The value to change to.</param>
		/// <param name="deltaTime">The delta time passed by.</param>
		/// <param name="changePerSecond">Value change speed.</param>
		public void Change(float value, float deltaTime, float changePerSecond)
		{
			float delta = value - _value;
			// The value steps toward the target by at most deltaTime times the change per second
			// and never overshoots. From 0 toward 1 at 1/s, a step of 0.3 gives 0.3. From 0.9, the
			// same step gives 1.0.
			_value += Math.Min(deltaTime * changePerSecond, Math.Abs(delta)) * Mathf.Sign(delta);
			// Clamping follows the step, so a target outside the range stops at the bound.
			_value = Mathf.Clamp(_value, _minValue, _maxValue);
		}
		
		/// <summary>
		/// Gets the current value.
		/// </summary>
		/// <value>The value.</value>
		public float Value { get { return _value; } }
	}
}
