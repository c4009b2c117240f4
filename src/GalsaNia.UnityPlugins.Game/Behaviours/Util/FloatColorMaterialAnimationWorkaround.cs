/*
 * Pushes one float property and one color property onto the renderer's material. It writes only
 * when either inspector value differs from what was last applied. With makePersistent set,
 * SetPersistence first replaces the values with those from the persistence state. Each later
 * change is then also written back into that state.
 */
using System.Linq;
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    /// <summary>
    /// NOTE: doesn't get the renderer from the children of the gameobject.
    /// </summary>
    public class FloatColorMaterialAnimationWorkaround : MonoBehaviour, IPersistenceBehaviour
    {
        public bool useSharedMaterial = true;
        public bool makePersistent = false;

        public string propertyName1;
        public float value;

        public string propertyName2;
        public Color color;

        /// <summary>
        /// Both start null, so the first Update always applies the values.
        /// </summary>
        private float? oldValue = null;
        private Color? oldColor = null;

        private PersistenceState _state;

        public void Update()
        {
            // A nullable that is still null never compares equal to a value, so this early return
            // only happens after the first write.
            if (oldValue == value == true && oldColor == color == true) return;

            Material m;
            if (useSharedMaterial)
            {
                // The shared material changes every renderer using it; renderer.material affects
                // this renderer only.
                m = renderer.sharedMaterial;
            }
            else
            {
                m = renderer.material;
            }
            if (m == null)
            {
                Debug.LogWarning("Can't find material on " + name + ", can't set property.");
                return;
            }

            // The state is written only when persistence is enabled and SetPersistence has
            // supplied a state.
            if (makePersistent && _state != null)
            {
                _state.SetData(propertyName1, "value", value);
                _state.SetData(propertyName2, "color_r", color.r);
                _state.SetData(propertyName2, "color_g", color.g);
                _state.SetData(propertyName2, "color_b", color.b);
                _state.SetData(propertyName2, "color_a", color.a);
            }

            m.SetFloat(propertyName1, value);
            m.SetColor(propertyName2, color);

            oldValue = value;
            oldColor = color;
        }

        /// <see cref="IPersistenceBehaviour" />
        public void SetPersistence(PersistenceState state)
        {
            _state = state;
            if (makePersistent)
            {
                value = _state.GetData(propertyName1, "value", value);
                // The color is stored as four separate floats, one per channel, under
                // propertyName2.
                color.r = _state.GetData(propertyName2, "color_r", color.r);
                color.g = _state.GetData(propertyName2, "color_g", color.g);
                color.b = _state.GetData(propertyName2, "color_b", color.b);
                color.a = _state.GetData(propertyName2, "color_a", color.a);
            }
        }
}
}
