using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.SystemEventHandlers;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
    /// <summary>
    /// This application component is responsible for managing the individual <see cref="AbstractSystemEventHandler" />
    /// instances.
    /// </summary>
    public class SystemEventManager : AbstractApplicationComponent {
        /// <summary>
        /// Stores all handler instances that react on application state changes.
        /// </summary>
        protected List<AbstractSystemEventHandler> _handlers = new List<AbstractSystemEventHandler>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The current game application</param>
        public SystemEventManager(AbstractGameApplication application)
            : base(application) {
            // intentionally left empty
        }

        /// <summary>
        /// Initializes and registers all handlers for system event.
        /// </summary>
        public override void Init() {
            CreateHandlers();
            // Sorted by ascending Priority before Init, so lower values initialize, update and get
            // state changes first; OrderBy is stable, so equal priorities keep creation order.
            _handlers = _handlers.OrderBy(handler => handler.Priority).ToList();
            _handlers.ForEach(handler => handler.Init());
            // Reached only after every handler's Init returned; an exception in one handler leaves
            // the manager uninitialized.
            SetInitialized();
        }

        /// <summary>
        /// Override this to create all system event handler instances.
        /// </summary>
        public virtual void CreateHandlers() {
            // intentionally empty
        }
        
        public override void OnUpdate() {
            foreach (AbstractSystemEventHandler handler in _handlers) {
                handler.OnUpdate();
            }
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
            _handlers.ForEach(handler => handler.OnApplicationStateChanged(oldState, newState));
        }
    }
}
