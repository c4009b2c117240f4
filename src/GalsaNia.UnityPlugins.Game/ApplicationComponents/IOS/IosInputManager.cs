using System;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Util;

using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using GalsaNia.UnityPlugins.Game.View.Menu.Main.Tablets;
using GalsaNia.UnityPlugins.Game.View.InGame;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS {
    /// <summary>
    /// Touch variant of the input manager: a main-action press only records a drag target, and the
    /// tap is handled on release so a drag can begin without using anything.
    /// </summary>
    public class IosInputManager : InputManager {

        #region Constructor

        public IosInputManager(AbstractGameApplication application)
            : base(application) {
        }
        #endregion Constructor

        #region IApplicationComponent methods
        public override void Init()
        {
            // Set before base.Init, so multiple simultaneous touches are already reported when the
            // provider is created there.
            Input.multiTouchEnabled = true;
            base.Init();
        }

        /// <summary>
        /// The configured type is ignored, so a config change to any input type still yields a
        /// touch provider.
        /// </summary>
        protected override void SetInputType(Config.InputType type)
        {
            _inputPovider =
                new TouchInputProvider();
        }

        /// <summary>
        /// Set on every main press from picking, and null when the press did not hit an item asset.
        /// </summary>
        GalsaNia.Game.Core.Assets.ItemAsset _dragTarget = null;
        public override void OnUpdate()
        {
            if (_inputPovider != null)
            {
                bool inClipping = (Application.DebugView == null
                    || CursorPosition == null
                    || CursorPosition == null ? false : Application.DebugView.IsClipping(CursorPosition.Value));
                if (!inClipping)
                {
                    _inputPovider.Update();
                    // This is one else-if chain, so only the first matching transition is handled
                    // per frame, in this order; a drag start in the same frame as a main press is
                    // not handled that frame.
                    if (_inputPovider.IsActionActivated(InputAction.MainAction))
                    {
                        UpdateDragTarget();
                    }
                    else if (_inputPovider.IsActionDeactivated(InputAction.MainAction))
                    {
                        HandleIOSMainAction();
                        // Focus is dropped after every main release, once the tap has been
                        // handled.
                        ClearFocus();
                    }
                    else if (_inputPovider.IsActionActivated(InputAction.SecondaryAction))
                    {
                        HandleIOSSecondaryAction();
                    }
                    else if (_inputPovider.IsActionDeactivated(InputAction.SecondaryAction))
                    {
                        // The GUI is told the long touch ended before the book view checks it. The
                        // book view's result is not used here.
                        Application.GuiSystem.LongTouchEnded();
                        HandleSecondaryActionBookView();
                    }
                    else if (_inputPovider.IsActionActivated(InputAction.DragAction))
                    {
                        HandleStartDragAction();
                    }
                    else if (_inputPovider.IsActionActive(InputAction.DragAction))
                    {
                        // While dragging, the inventory hides once the touch leaves both the
                        // inventory and the edge-menu button, and shows while the touch is over
                        // that button.
                        InventoryView inventoryView = Application.InGameViewManager.InventoryView;
                        EdgeMenuView edgeMenu = Application.InGameViewManager.EdgeMenuView;
                        if (inventoryView.IsActive && !inventoryView.MouseOverInventory() && !edgeMenu.MouseOverInventoryButton())
                        {
                            Application.InGameViewManager.InventoryView.Hide();
                        }
                        else if (!inventoryView.IsActive && edgeMenu.MouseOverInventoryButton())
                        {
                            Application.InGameViewManager.InventoryView.Show();
                        }
                    }
                    else if (_inputPovider.IsActionDeactivated(InputAction.DragAction))
                    {
                        HandleEndDragAction();
                    }

                    foreach (KeyValuePair<InputAction, List<InputEntity>> handlers in _actionHandler)
                    {
                        if (_inputPovider.IsActionActivated(handlers.Key))
                            UpdateInputHandler(handlers, InputState.Activated);
                        if (_inputPovider.IsActionDeactivated(handlers.Key))
                            UpdateInputHandler(handlers, InputState.Deactivated);
                    }

                    // Registrations are applied only after dispatch, so the dictionary is not
                    // modified while it is enumerated. A handler registered during this frame
                    // first receives input next frame.
                    if (_handlerToRegister.Count > 0)
                    {
                        foreach (var entity in _handlerToRegister)
                        {
                            _RegisterAction(entity);
                        }
                        _handlerToRegister.Clear();
                    }

                    if (_handlerToUnRegister.Count > 0)
                    {
                        foreach (var entity in _handlerToUnRegister)
                        {
                            _UnRegisterAction(entity);
                        }
                        _handlerToUnRegister.Clear();
                    }
                }
            }

            // Runs even when there is no provider or the cursor is over the debug view.
            DebugKeys.Update(Application);
        }

        /// <summary>
        /// Every handler is always called, in ascending priority order. Once any handler returns
        /// true, all later ones receive true. Returns false, true, false pass in false, false,
        /// true.
        /// </summary>
        private static void UpdateInputHandler(KeyValuePair<InputAction, List<InputEntity>> handlers,
            InputState inputState) {
            bool eventBlock = false;
            bool result;
            foreach (InputEntity entity in handlers.Value) {
                result = entity.handler(handlers.Key, inputState, eventBlock);
                eventBlock = eventBlock || result;
            }
        }

        #endregion IApplicationComponent methods


    #region Input Handler
            private void UpdateDragTarget()
            {
                var objectToPick = Application.GuiSystem.UpdatePickingAndGetObject();
                if (objectToPick is GalsaNia.Game.Core.Assets.ItemAsset)
                    _dragTarget = (GalsaNia.Game.Core.Assets.ItemAsset)objectToPick;
                else
                    _dragTarget = null;
            }

        #region Main Action
        /// <summary>
        /// Tries to use the main action with GuiSystem.
        /// </summary>
        /// <returns>true, if any GuiElement was touched, otherwise false.</returns>
        private bool HandleMainActionGuiSystem()
        {
            return Application.GuiSystem.Clicked();
        }

        /// <summary>
        /// Tries to use the main action with BookView.
        /// </summary>
        /// <returns>true, if any GuiElement of the BookView was touched, otherwise false.</returns>
        private bool HandleMainActionBookView()
        {
            return Application.BookView.Clicked();
        }

        /// <summary>
        /// Try to abort cutscene with main action.
        /// </summary>
        /// <returns>True, if cutscene was skipped.</returns>
        private bool HandleMainActionAbortSequence()
        {
            // A non-blocking sequence is aborted and the tap is not consumed, so it goes on to the
            // dialog, item and move steps. A blocking one is skipped and the tap ends there.
            if (Context.SequencePlayer.IsActive)
            {
                if (!Context.SequencePlayer.IsBlocking)
                {
                    Context.SequencePlayer.AbortSequence(GalsaNia.Game.Core.Game.ActionSequencePlayer.MAIN_CHANNEL);
                    // Versuche erstmal den Seq zu Stoppen, wenn der Spieler gerade geredet will
                }
                else
                {
                    Context.SequencePlayer.Skip();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Use an item with the main action.
        /// </summary>
        /// <returns>True, if an item was used.</returns>
        private bool HandleMainActionUseItem()
        {
            if (Context.MouseOverItem != null)
            {
                Control.UseCurrentItem();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order of precedence: GUI, book, then (needing Control) sequence, open dialog, hovered
        /// item, and finally avatar movement.
        /// </summary>
        private void HandleIOSMainAction()
        {
            if (HandleMainActionGuiSystem()) return;
            if (HandleMainActionBookView()) return;
            if (Control == null) return;
            if (HandleMainActionAbortSequence()) return;
            if (Context.DialogSystem.IsActive) return;
            if (HandleMainActionUseItem())
            {
                return;
            }
            // The avatar moves only when nothing is hovered or held and the game is in-game; a tap
            // where picking finds no position does nothing.
            if (Context.MouseOverItem == null && Context.HandItem == null && Application.ApplicationState == ApplicationState.Ingame)
            {
                Vector3? pickingPosition = Application.Picking.PickPosition();
                if (pickingPosition != null)
                {
                    Control.MoveAvatarCloseTo(pickingPosition.Value);
                }
            }
        }
        #endregion Main Action

        #region Drag Action
 
        private void HandleStartDragAction()
        {
            if (Control == null) return;

            // A drag only acts on the item picked at the press; a drag that started elsewhere does
            // nothing here.
            if (_dragTarget != null)
            {
                Control.UseUtem(_dragTarget);
            }
        }

        /// <summary>
        /// On release, a hovered item is used as the drop target; otherwise the hand item is
        /// cancelled.
        /// </summary>
        private void HandleEndDragAction()
        {
            if (Context == null) return;
            if (!Control.MayInteract(BlockOperations.Gui | BlockOperations.Inventory)) return;
            if (HandleMainActionUseItem()) return;
            if (HandleSecondaryActionCancelHandItem())
            {
                return;
            }
        }
        #endregion

        #region Secondary Action
        /// <summary>
        /// Tries to use the secondary action with GuiSystem.
        /// </summary>
        /// <returns>True, if any GuiElement was touched, otherwise false.</returns>
        private bool HandleSecondaryActionGuiSystem()
        {
            return Application.GuiSystem.LongTouchStarted();
        }

        /// <summary>
        /// Tries to use the secondary action with BookView.
        /// </summary>
        /// <returns>true, if any GuiElement of the BookView was long touched, otherwise false.</returns>
        private bool HandleSecondaryActionBookView()
        {
            return Application.BookView.LongTouched();
        }

        /// <summary>
        /// Focus an item with the secondary action.
        /// </summary>
        /// <returns>True, if an item was used.</returns>
        private bool HandleSecondaryActionUseItem()
        {
            if (Context.MouseOverItem != null)
            {
                SetFocus(Context.MouseOverItem);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancel item in hand with a secondary action.
        /// </summary>
        /// <returns>True, if an item was used.</returns>
        private bool HandleSecondaryActionCancelHandItem()
        {
            if (Context.HandItem != null)
            {
                Control.SetHandItem(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancelling a held item takes precedence over a GUI long touch, which takes precedence
        /// over focusing the hovered item.
        /// </summary>
        private void HandleIOSSecondaryAction()
        {
            if (Context == null) return;
            if (!Control.MayInteract(BlockOperations.Gui | BlockOperations.Inventory)) return;
            if (HandleSecondaryActionCancelHandItem()) return;
            if (HandleSecondaryActionGuiSystem()) return;
            HandleSecondaryActionUseItem();
        }

        /// <summary>
        /// A null item clears the focus instead.
        /// </summary>
        private void SetFocus(GalsaNia.Game.Core.Assets.ItemAsset item)
        {
            if (item == null)
            {
                ClearFocus();
                return;
            }
            // object blink
            FocusItem(item);
        }

        private void ClearFocus()
        {
            FocusItem(null);
        }

        private void FocusItem(GalsaNia.Game.Core.Assets.ItemAsset item)
        {
             Application.TouchPickingView.FocusItem(item);
        }
        #endregion Secondary Action

        #endregion
    }
}
