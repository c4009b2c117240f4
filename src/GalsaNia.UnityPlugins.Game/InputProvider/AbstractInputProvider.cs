using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Base for input providers. Provides common functionality to all input providers.
    /// </summary>
    public abstract class AbstractInputProvider
    {
        /// <summary>
        /// Gets a vector which is forming a 2D input, most commonly this will be used for the movement.
        /// </summary>
        public abstract Vector2 GetMainVector();
        /// <summary>
        /// Gets a vector which is forming a 2D input, most commonly this will be used for the view or cursor movement.
        /// </summary>
        public abstract Vector2 GetSecondaryVector();
        /// <summary>
        /// Gets a value on the interval [-1,1], which defines the current trigger axis state.
        /// </summary>
        public abstract float GetTriggerAxis();
        /// <summary>
        /// Gets a 2D position defining the current mouse cursor position.
        /// </summary>
        public abstract Vector2? GetCursorPosition();


        /// <summary>
        /// Updates the inner mapping of input states
        /// </summary>
        public virtual void Update()
        {
            // All masks are emptied each frame. Derived providers refill them after calling
            // base.Update.
            activatedActions = 0;
            activeActions    = 0;
            deactivatedActions = 0;
        }

        /// <summary>
        /// Checks whether an action has been activated, this means exactly one time.
        /// </summary>
        /// <param name="action">The action to be checked.</param>
        public virtual bool IsActionActivated(InputAction action)
        {
            // InputAction values act as bit flags. A value with several bits set matches if any
            // one of them is set.
            return (activatedActions & (int)action) != 0;
        }
        /// <summary>
        /// Checks whether an action is active, this method will return true as long as the
        /// action will be hold down.
        /// </summary>
        /// <param name="action">The action to be checked.</param>
        public virtual bool IsActionActive(InputAction action)
        {
            return (activeActions & (int)action) != 0;
        }
        /// <summary>
        /// Checks whether an action has been released.
        /// </summary>
        /// <param name="action">The action to be checked.</param>
        public virtual bool IsActionDeactivated(InputAction action)
        {
            return (deactivatedActions & (int)action) != 0;
        }

        /// <summary>
        /// Not all action sets provide this. If a drag started, up until dragging it may change to other positions during
        /// the drag movement. If this is not needed, it returns null.
        /// </summary>
        /// <returns>The start position of a drag.</returns>
        public virtual Vector2? GetDragStartPosition()
        {
            return null;
        }


        /// <summary>
        /// Maps an action to certain key.
        /// </summary>
        protected virtual void MapAction(InputAction action, KeyCode code)
        { 
            // Press, hold and release are checked separately, so on the press frame an action is
            // both activated and active.
            if (Input.GetKeyDown(code))
                activatedActions |= (int)action;

            if (Input.GetKey(code))
                activeActions |= (int)action;

            if (Input.GetKeyUp(code))
                deactivatedActions |= (int)action;
        }

        /// <summary>
        /// Maps an action to a mouse button.
        /// </summary>
        protected virtual void MapAction(InputAction action, int mouseButton)
        {
            if (Input.GetMouseButtonDown(mouseButton))
                activatedActions |= (int)action;

            if (Input.GetMouseButton(mouseButton))
                activeActions |= (int)action;

            if (Input.GetMouseButtonUp(mouseButton))
                deactivatedActions |= (int)action;
        }


        internal bool HasActiveActions()
        {
            return activatedActions != 0;
        }


        /// <summary>
        /// Each int holds the InputAction bits collected for the current frame, one mask per phase.
        /// </summary>
        protected int activatedActions = 0;
        protected int activeActions = 0;
        protected int deactivatedActions = 0;
    }
}
