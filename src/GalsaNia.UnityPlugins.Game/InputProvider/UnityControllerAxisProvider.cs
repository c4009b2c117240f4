using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// This thakes care of supplying the game engine with input data.
    /// </summary>
    public class UnityControllerAxisProvider : IControllerAxisProvider
    {

        /// <summary>
        /// Must not be null; every query dereferences it.
        /// </summary>
        private InputManager _mgr = null;

        /// <summary>
        /// requires to be passed the input manager, otherwise informational data on the
        /// gamepad state would not be available.
        /// </summary>
        /// <param name="mgr"></param>
        public UnityControllerAxisProvider(InputManager mgr)
        {
            _mgr = mgr;
        }

        #region Implement IControllerAxisProvider
        public Vector2D QueryLeftStick()
        {
            return _mgr.MainVector.ToPixelprachtVector();
        }

        public Vector2D QueryRightStick()
        {
            return _mgr.SecondaryVector.ToPixelprachtVector();
        }

        public bool Enabled()
        {
            // Reports whether the manager's control currently allows interaction.
            return _mgr.Control.MayInteract();
        }
        #endregion
    }
}
