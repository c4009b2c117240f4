/*
 * Binds a ScriptableObject of editable values to a single GUI element. Setting Target links the
 * two in both directions, Push copies the values into the element through OnPush, and Pull reads
 * them back through OnPull.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public abstract class GuiProperties : ScriptableObject, IGuiProperties
    {
        private AbstractGuiElement _target = null;

        public AbstractGuiElement Target
        {
            get
            {
                return _target;
            }
            set
            {
                // The value must be non-null, and the element's Properties is pointed back at this
                // object.
                value.Properties = this;
                _target = value;
            }
        }

        public void Push()
        {
            // Change-driven updates are switched off while OnPush assigns several values, then
            // switched back on. Push requires Target to be set.
            _target.UpdatePropertiesOnChange = false;
            OnPush();
            _target.UpdatePropertiesOnChange = true;
        }

        public void Pull()
        {
            OnPull();
        }

        protected abstract void OnPush();
        protected abstract void OnPull();
    }
}
