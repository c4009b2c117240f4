/*
 * Base for system event handlers: subclasses supply a Priority and may override Init, OnUpdate and
 * OnApplicationStateChanged, which do nothing by default.
 */
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.SystemEventHandlers
{
    public abstract class AbstractSystemEventHandler
    {
        public abstract int Priority
        {
            get;
        }

        public virtual void Init(){}

        #region Event handling

        internal virtual void OnUpdate() { }
        internal virtual void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) { }

        #endregion
    }
}
