/*
 * Lets the Escape and Back keys answer the notification on screen: a single-option notification is
 * confirmed, otherwise the first option whose localisation key contains "cancel" is chosen. The
 * handler overrides the base manager's, which registers and unregisters it for both actions at
 * priority 10.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android {
    class AndroidNotificationManager : NotificationManager {

        public AndroidNotificationManager(AbstractGameApplication application)
            : base(application) {
        }

        /// <summary>
        /// With no notification showing, the handler unregisters itself from both actions and
        /// returns false so the input passes on. Otherwise it returns true even when nothing was
        /// selected, so a notification with several options and no cancel option consumes the key.
        /// </summary>
        protected override bool OnEscapeActionHandler(InputAction action, InputManager.InputState inputState, bool handled) {
            if (_currentNotification == null) {
                Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
                return false;
            }
            if (!handled && inputState == InputManager.InputState.Activated) {
                var options = _currentNotification.GetOptions();
                if (options.Count() == 1) {
                    options.First().RaiseSelected();
                    return true;
                }
                // Only the first matching option is raised; the key match is a case-sensitive
                // substring test.
                foreach (var option in options) {
                    if (option.LocaKey.Contains("cancel")) {
                        option.RaiseSelected();
                        return true;
                    }
                }
            }
            return true;
        }
    }
}
