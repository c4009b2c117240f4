/*
 * Extends TabletsBookMenuViewManager so that Init, after the base initialization, also registers
 * OnBackActionHandler for InputAction.BackAction on the application's input manager, passing 50.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    class AndroidBookMenuViewManager : TabletsBookMenuViewManager
    {
        public AndroidBookMenuViewManager(AbstractGameApplication application) : base(application) { }

        public override void Init()
        {
            base.Init();
            Application.InputManager.RegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
        }
    }
}
