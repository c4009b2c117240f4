/*
 * Copies the public color field into a material's color property whenever it changes, so animating
 * the field drives the material. When makePersistent is set, it also mirrors the color into
 * persistence as four floats stored under propertyName with _r, _g, _b and _a suffixes, and
 * SetPersistence reads them back.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
	public class MaterialAnimationColorWorkaround : MonoBehaviour, IPersistenceBehaviour
	{
		public bool makePersistent = false;
		public string propertyName;
		public Color value;
		public Material targetMaterial;

		/// <summary>
		/// Null until the first successful write, which forces the initial copy.
		/// </summary>
		private Color? oldValue = null;
		private PersistenceState _state;

		public void Update()
		{
			if ((oldValue == null) || (value != oldValue))
			{
				if (targetMaterial == null)
				{
					Debug.LogWarning("Can't find material on " + name + ", can't set property " + propertyName);
					return;
				}

				// write to persistence
				if (makePersistent && _state != null)
				{
					_state.SetData(propertyName + "_r", "value", value.r);
					_state.SetData(propertyName + "_g", "value", value.g);
					_state.SetData(propertyName + "_b", "value", value.b);
					_state.SetData(propertyName + "_a", "value", value.a);
				}

				// write to material
				targetMaterial.SetColor(propertyName, value);
				oldValue = value;
			}
		}

		public void SetPersistence(PersistenceState state)
		{
			_state = state;
			// Each component defaults to the current field value, so a missing stored entry leaves
			// that component unchanged.
			if (makePersistent)
				value = new Vector4(_state.GetData(propertyName + "_r", "value", value.r), _state.GetData(propertyName + "_g", "value", value.g), _state.GetData(propertyName + "_b", "value", value.b), _state.GetData(propertyName + "_a", "value", value.a));
		}
	}
}
