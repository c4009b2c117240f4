/*
 * Polls the active input provider once per frame and turns its state into game actions. Main and
 * secondary actions drive item use, examination and avatar movement, analog vectors and the
 * trigger axis raise edge-triggered events, and every other action goes to handlers registered by
 * priority. The provider is chosen from the configured input type in Init and again when the
 * config changes. Registrations wait in two pending lists and are applied only at the end of a
 * processed OnUpdate, so the live handler table never changes while it is being walked. After each
 * scene change, scene behaviours implementing the matching interface receive this instance.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Behaviours;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// The attribute keeps MayInitialize false until a Config component is initialized, which Init
    /// depends on when it reads Application.Config.Data.
    /// </summary>
    [RequireApplicationComponent(typeof(Config))]
    public class InputManager : AbstractApplicationComponent
    {
        /// <summary>
        /// A handler receives the action, whether it was activated or deactivated this frame, and
        /// whether an earlier handler in the same dispatch already returned true. Its own return
        /// value marks the input as handled for the handlers after it.
        /// </summary>
        public delegate bool InputActionHandler(InputAction type, InputState state, bool handled);

        /// <summary>
        /// Immutable record of one registration. One handler may be registered for the same action
        /// under several priorities, and every lookup matches on the full triple of handler, action
        /// and priority.
        /// </summary>
        protected class InputEntity
        {
            public readonly int priority;
            public readonly InputAction action;
            public readonly InputActionHandler handler;
            public InputEntity(int priority, InputAction action, InputActionHandler handler)
            {
                this.priority = priority;
                this.action = action;
                this.handler = handler;
            }
        }


        public enum InputState
        {
            Activated = 0x0,
            Deactivated = 0x1
        }
        /// <summary>
        /// Hysteresis bounds for the vector and trigger events: an event fires when the magnitude
        /// rises above THRESHOLD_UPPER and rearms only after it drops below THRESHOLD_LOWER.
        /// THRESHOLD_LOWER is also the dead zone for direct avatar movement.
        /// </summary>
        public const float THRESHOLD_BESTFIT = 0.5f;
        public const float THRESHOLD_LOWER = 0.20f;
        public const float THRESHOLD_UPPER = 0.80f;

        /// <summary>
        /// One latch per analog input; true means the event has fired and is waiting for the value
        /// to fall below THRESHOLD_LOWER.
        /// </summary>
        private bool _mainVectorChanged = false;
        private bool _secondaryVectorChanged = false;
        private bool _triggerAxisChanged = false;

        public EventUtil<Action<Vector2>> OnMainVectorChanged = new EventUtil<Action<Vector2>>();
        public EventUtil<Action<Vector2>> OnSecondaryVectorChanged = new EventUtil<Action<Vector2>>();
        public EventUtil<Action<float>> OnTriggerAxisChanged = new EventUtil<Action<float>>();
        public EventUtil<Action> OnInputDone = new EventUtil<Action>();

        protected AbstractInputProvider _inputPovider;

        private bool _paused = false;

        /// <summary>
        /// Pending additions and removals, applied after dispatch in OnUpdate. _actionHandler holds
        /// the live handlers for each action, and each list is kept sorted by ascending priority
        /// value.
        /// </summary>
        protected List<InputEntity> _handlerToRegister = new List<InputEntity>();
        protected List<InputEntity> _handlerToUnRegister = new List<InputEntity>();
        protected Dictionary<InputAction, List<InputEntity>> _actionHandler = new Dictionary<InputAction, List<InputEntity>>();

        public InputManager(AbstractGameApplication application) : base(application) { }

        /// <summary>
        /// The provider is created before SetInitialized, so it already exists when other
        /// components first see this one as initialized.
        /// </summary>
        public override void Init()
        {
            SetInputType(Application.Config.Data.Input);
            base.Init();
        }

        /// <summary>
        /// The provider is recreated only when the input type differs, so a provider set by
        /// ConstrainController survives config changes that keep the same input type.
        /// </summary>
        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            if (oldConfig == null && newConfig != null || oldConfig.Input != newConfig.Input)
                SetInputType(newConfig.Input);
        }

        /// <summary>
        /// Behaviours are looked up again on every scene change because the newly loaded scene
        /// brings new instances that need a reference to this manager.
        /// </summary>
        public override void OnSceneChanged(SceneChangeRequest request)
        {
            SetComponentBehaviours<InputManager>(this);
            base.OnSceneChanged(request);
        }

        /// <summary>
        /// Registration is deferred: the handler takes effect at the end of the next processed
        /// OnUpdate. A matching pending removal is cancelled, and nothing is queued if the same
        /// triple is already live or already pending, so repeated calls never create duplicates.
        /// </summary>
        public void RegisterAction(InputAction action, InputActionHandler handler, int priority = 50)
        {
            // remove from unregister in case registered again before deregisterung
            InputEntity inputEntry = _handlerToUnRegister.Find(ie => ie.handler == handler && ie.action == action && ie.priority == priority);
            if (inputEntry != null) _handlerToUnRegister.Remove(inputEntry);

            // check if registeres allready at the core, dont care about deregister list
            inputEntry = null;
            if (_actionHandler.ContainsKey(action))
            {
                inputEntry = _actionHandler[action].Find(ie => ie.priority == priority && ie.action == action && ie.handler == handler);
            }

            // if not registered, check if somethings allready waiting to be registered at the core, dont care about deregister list
            if (inputEntry == null && _handlerToRegister.Find(ie => ie.handler == handler && ie.action == action && ie.priority == priority) == null)
                _handlerToRegister.Add(new InputEntity(priority, action, handler));
        }

        /// <summary>
        /// A matching pending registration is simply dropped. Otherwise a live entry with the same
        /// handler, action and priority is queued for removal, so the priority must equal the one
        /// used at registration or nothing is found.
        /// </summary>
        public void UnRegisterAction(InputAction action, InputActionHandler handler, int priority = 50)
        {
            // remove if action is in registered list
            InputEntity inputEntry = _handlerToRegister.Find(ie => ie.handler == handler && ie.action == action && ie.priority == priority);
            if (inputEntry != null)
                _handlerToRegister.Remove(inputEntry);

            // if test will fail when an action was loaded and istants removed.
            // will only be an error if you remove actions on to many different position or with wrong priority
            // removing this will save one find operation per Deregistration
            if (inputEntry == null && _actionHandler.ContainsKey(action))
            {
                // The live entry instance itself is queued because _UnRegisterAction removes by
                // reference.
                inputEntry = _actionHandler[action].Find(ie => ie.priority == priority && ie.action == action && ie.handler == handler);
                if (inputEntry != null) _handlerToUnRegister.Add(inputEntry);
            }
        }

        /// <summary>
        /// Re-sorting after each add keeps lower priority values first. Example: priorities 50, 10
        /// and 50 are dispatched as 10, then the two 50s. List.Sort is not stable, so handlers with
        /// equal priority have no guaranteed order.
        /// </summary>
        protected void _RegisterAction(InputEntity entity)
        {
            if (!_actionHandler.ContainsKey(entity.action))
                _actionHandler.Add(entity.action, new List<InputEntity>());
            _actionHandler[entity.action].Add(entity);
            _actionHandler[entity.action].Sort((a, b) => a.priority - b.priority);
        }

        /// <summary>
        /// The action's list stays in the dictionary even after it becomes empty; an empty list
        /// simply dispatches to nobody.
        /// </summary>
        protected void _UnRegisterAction(InputEntity entity)
        {
            if (_actionHandler.ContainsKey(entity.action) && _actionHandler[entity.action].Contains(entity))
            {
                _actionHandler[entity.action].Remove(entity);
            }
        }

        /// <summary>
        /// Every input type except Controller, Touch included, gets the classic provider.
        /// </summary>
        protected virtual void SetInputType(Config.InputType type)
        {
            switch (type)
            {
                default:
                    _inputPovider = new ClassicInputProvider();
                    break;
                case Config.InputType.Controller:
                    _inputPovider = new ControllerInputProvider();
                    break;
            }
        }

        ///
        /// Helper
        ///

        /// <summary>
        /// Cursor position if supported.
        /// </summary>
        public UnityEngine.Vector2? CursorPosition
        {
            // Without a provider, each reading falls back to null, a zero vector or a zero trigger
            // value.
            get { return _inputPovider != null ? _inputPovider.GetCursorPosition() : null; }
        }

        /// <summary>
        /// Start position of a drag operation, or null if there is none.
        /// </summary>
        public UnityEngine.Vector2? DragStartPosition
        {
            get { return _inputPovider != null ? _inputPovider.GetDragStartPosition() : null; }
        }

        /// <summary>
        /// Main direction vector.
        /// </summary>
        public UnityEngine.Vector2 MainVector
        {
            get { return _inputPovider != null ? _inputPovider.GetMainVector() : Vector2.zero; }
        }

        /// <summary>
        /// Secondary direction vector.
        /// </summary>
        public UnityEngine.Vector2 SecondaryVector
        {
            get { return _inputPovider != null ? _inputPovider.GetSecondaryVector() : Vector2.zero; }
        }

        /// <summary>
        /// Trigger axis.
        /// </summary>
        public float TriggerAxis
        {
            get { return _inputPovider != null ? _inputPovider.GetTriggerAxis() : 0;  }
        }

        /// <summary>
        /// Order within a frame: provider update, built-in actions, analog events, custom handler
        /// dispatch, then pending registrations. OnInputDone and DebugKeys run after all of that.
        /// </summary>
        public override void OnUpdate()
        {
            // While the debug view is enabled the whole update is skipped, DebugKeys included.
            if (Application.DebugView != null && Application.DebugView.Enabled)
                return;

            // With the cursor over the debug view, the provider is not updated and nothing is
            // dispatched. OnInputDone below still checks the provider's state from its last
            // update.
            if (_inputPovider != null)
            {

                // check if cursor is on top of the debug view. if so ignores input, since the debug view is clickable
                if (!(Application.DebugView != null && CursorPosition.HasValue && CursorPosition.HasValue
                    && Application.DebugView.IsClipping(CursorPosition.Value)))
                {
                    // The built-in actions form an else-if chain: a main action wins over a
                    // secondary action in the same frame, and direct controller movement runs only
                    // when neither was activated.
                    _inputPovider.Update();

                    /// BASIC ACTIONS
                    if (_inputPovider.IsActionActivated(InputAction.MainAction))
                    {
                        HandleMainAction();
                    }
                    else if (_inputPovider.IsActionActivated(InputAction.SecondaryAction))
                        HandleSecondaryAction();
                    else if (IsController())
                        HandleDirectInput();

                    /// VECTORS

                    if (OnMainVectorChanged != null)
                    {
                        // Example: magnitudes 0.9, 0.5, 0.1 and 0.85 on successive frames fire the
                        // event at 0.9, do nothing at 0.5, rearm at 0.1 and fire again at 0.85.
                        if (MainVector.magnitude > THRESHOLD_UPPER && !_mainVectorChanged)
                        {
                            OnMainVectorChanged.Invoke(MainVector);
                            _mainVectorChanged = true;
                        }
                        else if (MainVector.magnitude < THRESHOLD_LOWER && _mainVectorChanged)
                            _mainVectorChanged = false;
                    }

                    if (OnSecondaryVectorChanged != null)
                    {
                        if (SecondaryVector.magnitude > THRESHOLD_UPPER && !_secondaryVectorChanged)
                        {
                            OnSecondaryVectorChanged.Invoke(SecondaryVector);
                            _secondaryVectorChanged = true;
                        }
                        else if (SecondaryVector.magnitude < THRESHOLD_LOWER && _secondaryVectorChanged)
                            _secondaryVectorChanged = false;
                    }

                    if (OnTriggerAxisChanged != null)
                    {
                        // The absolute value lets a pull in either direction fire the event, but
                        // listeners receive the signed value.
                        if (Mathf.Abs(TriggerAxis) > THRESHOLD_UPPER && !_triggerAxisChanged)
                        {
                            OnTriggerAxisChanged.Invoke(TriggerAxis);
                            _triggerAxisChanged = true;
                        }
                        else if (Mathf.Abs(TriggerAxis) < THRESHOLD_LOWER && _triggerAxisChanged)
                            _triggerAxisChanged = false;
                    }

                    /// UPDATE CUSTOM ACTIONS
                    foreach (KeyValuePair<InputAction, List<InputEntity>> entry in _actionHandler)
                    {
                        // Activation and deactivation are checked separately, so one action can
                        // get both dispatches in the same frame.
                        if (_inputPovider.IsActionActivated(entry.Key))
                            UpdateInputHandler(entry, InputState.Activated);

                        if (_inputPovider.IsActionDeactivated(entry.Key))
                            UpdateInputHandler(entry, InputState.Deactivated);
                    }

                    // register / deregister new input action handlers
                    if (_handlerToRegister.Count > 0)
                    {
                        // Pending lists are flushed only here, after the dispatch loop, so
                        // handlers can call RegisterAction or UnRegisterAction from inside a
                        // callback without changing _actionHandler during enumeration. Additions
                        // are applied before removals.
                        foreach (InputEntity inputEntity in _handlerToRegister)
                        {
                            _RegisterAction(inputEntity);
                        }
                        _handlerToRegister.Clear();
                    }

                    if (_handlerToUnRegister.Count > 0)
                    {
                        foreach (InputEntity inputEntity in _handlerToUnRegister)
                        {
                            _UnRegisterAction(inputEntity);
                        }
                        _handlerToUnRegister.Clear();
                    }
                }

                // notify when any input is active
                if (_inputPovider.HasActiveActions() || MainVector.magnitude > THRESHOLD_UPPER
                    || SecondaryVector.magnitude > THRESHOLD_UPPER || Mathf.Abs(TriggerAxis) > THRESHOLD_UPPER)
                    OnInputDone.Invoke();
            }

            /// udpatec the debug fast travel stuff
            DebugKeys.Update(Application);
        }

        ///
        /// Update DONE
        ///
        
        private static void UpdateInputHandler(KeyValuePair<InputAction, List<InputEntity>> handlers, InputState inputState)
        {
            // Every handler in the list is called, even after one has returned true; handled only
            // informs the handlers that follow. Example: if three handlers return false, true and
            // false, they receive handled values of false, false and true.
            bool handled = false;
            bool temp;
            foreach (InputEntity IE in handlers.Value)
            {
                temp = IE.handler(handlers.Key, inputState, handled);
                handled = handled ? true : temp;
            }
        }


        /// Code Innate Supportion
        ///

        private void HandleDirectInput()
        {
            // Direct movement is limited to the in-game state, with a control present that
            // currently allows interaction.
            if (Control == null || !Control.MayInteract() || Application.ApplicationState != ApplicationState.Ingame)
                return;

            // A new direct move starts only when the avatar is not already moving.
            if (MainVector.magnitude > THRESHOLD_LOWER && !Control.IsAvatarMoving())
                Control.MoveAvatarDirectly(GetControllerAxisProvider());
        }

        private void HandleMainAction()
        {
            // A click consumed by the GUI or the book view ends all further handling of the main
            // action.
            if (Application.GuiSystem.Clicked()) return;
            if (Application.BookView.Clicked()) return;
            if (Control == null) return;

            // For a non-blocking sequence with non-controller input, the sequence is aborted on
            // the main channel and handling goes on to items and movement. A blocking sequence or
            // controller input skips the sequence instead and ends handling for this click.
            if (Context.SequencePlayer.IsActive)
            {
                if (!Context.SequencePlayer.IsBlocking && !IsController()) // if blocking wait for sequence end
                    Context.SequencePlayer.AbortSequence(ActionSequencePlayer.MAIN_CHANNEL);
                else
                {
                    Context.SequencePlayer.Skip();
                    return;
                }
            }

            // An active dialog swallows the click once any sequence handling is done.
            if (Context.DialogSystem.IsActive) return;


            // An item under the cursor takes precedence over movement. With no item there, a click
            // moves the avatar only when nothing is held in hand and the game is in the in-game
            // state.
            if (Context.MouseOverItem != null) // will interrupt running anims - code this is lazy
            {
                Control.UseCurrentItem();
                return;
            }
            else if (Context.MouseOverItem == null && Context.HandItem == null && Application.ApplicationState == ApplicationState.Ingame)
            {
                // When PickPosition returns no position the click does nothing.
                Vector3? pos = Application.Picking.PickPosition();
                if (pos.HasValue)
                    Control.MoveAvatarCloseTo(pos.Value);
            }
        }

        private void HandleSecondaryAction()
        {
            if (Context == null) return;
            if (!Control.MayInteract(BlockOperations.Gui | BlockOperations.Inventory)) return;

            // A held item is put away first; the item under the cursor is examined only when the
            // hand is empty.
            if (Context.HandItem != null)
                Control.SetHandItem(null);
            else if (Context.MouseOverItem != null)
                Control.ExamineCurrentItem();
        }

        ///
        /// Helper
        ///

        internal Boolean IsController()
        {
            return Application.Config.Data.Input == Config.InputType.Controller;
        }

        internal Boolean IsTouch()
        {
            return Application.Config.Data.Input == Config.InputType.Touch;
        }

        /// <summary>
        /// Virtual so subclasses can supply a different axis source for direct movement; a new
        /// instance is created for each move.
        /// </summary>
        protected virtual IControllerAxisProvider GetControllerAxisProvider()
        {
            return new InputProvider.UnityControllerAxisProvider(this);
        }

        internal void ConstrainController(int axisIndex, int buttonIndex)
        {
            Debug.Log("Constring Input to: "+axisIndex+" "+buttonIndex);
            // The constrained provider replaces the current one until the next SetInputType call,
            // which happens in Init or when the configured input type changes.
            _inputPovider = new ConstrainedControllerInputProvider(axisIndex, buttonIndex);
        }
    }
}
