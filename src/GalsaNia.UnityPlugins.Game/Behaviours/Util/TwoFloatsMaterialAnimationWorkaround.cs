/*
 * Writes two float values onto a renderer's material by property name whenever either value
 * changes, and can save and restore them through a PersistenceState.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    public class TwoFloatsMaterialAnimationWorkaround : MonoBehaviour, IPersistenceBehaviour
    {
        public bool useSharedMaterial = true;
        
        public string propertyName1;
        public float value1;
        
        public string propertyName2;
        public float value2;
        
        public bool makePersistent = false;

        private PersistenceState _state;

        /// <summary>
        /// Null until the first successful write, so the first Update always applies both values.
        /// </summary>
        private float? oldValue1 = null;
        private float? oldValue2 = null;

        public void Update()
        {
            if (oldValue1 == value1 && oldValue2 == value2)
                return;

            Material material;
            if (useSharedMaterial)
                material = renderer.sharedMaterial;
            else
                material = renderer.material;

            if (material == null)
            {
                Debug.LogWarning("Can't find material on " + name + ", can't set property.");
                // Returning before the old values are recorded makes the write retry every frame
                // until a material exists.
                return;
            }

            if (makePersistent && _state != null)
            {
                _state.SetData(propertyName1, "value1", value1);
                _state.SetData(propertyName2, "value2", value2);
            }
            material.SetFloat(propertyName1, value1);
            material.SetFloat(propertyName2, value2);
            oldValue1 = value1;
            oldValue2 = value2;
        }

        public void SetPersistence(PersistenceState state)
        {
            _state = state;
            
            // Restores saved values, falling back to the current field values; the next Update
            // sees the change and writes them to the material.
            if (makePersistent)
            {
                value1 = _state.GetData(propertyName1, "value1", value1);
                value2 = _state.GetData(propertyName2, "value2", value2);
            }
        }
    }
}
