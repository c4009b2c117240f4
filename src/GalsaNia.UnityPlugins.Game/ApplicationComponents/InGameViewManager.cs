/*
 * Creates the in-game screen views, links the edge menu to the inventory and hotspot views, and
 * registers handlers for the escape, back, inventory and hotspot input actions. ShowRequiredViews
 * recomputes which views are shown when the application state changes, when the game context
 * switches, and when the current game control reports a change in what may be interacted with. The
 * input handlers either switch between the in-game and in-game menu states or toggle the inventory
 * and hotspot views. Only the inventory and hotspot handlers ever return true.
 */
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.InGame;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Init registers input actions through Application.InputManager, so that component must exist.
    /// </summary>
    [RequireApplicationComponent(typeof(InputManager))]
    public class InGameViewManager : AbstractScreenViewManager
    {
        public MouseOverTextView MouseOverTextView { get; private set; }
        public SpokenTextView SpokenTextView { get; private set; }
        public RetroTextView RetroTextView { get; private set; }
        public DialogView DialogView { get; private set; }
        public EdgeMenuView EdgeMenuView { get; private set; }
        public InventoryView InventoryView { get; private set; }
        public HotspotView HotspotView { get; private set; }
        public OnScreenTextView OnScreenTextView { get; private set; }
        public PartyView PartyView { get; private set; }

        public InGameViewManager(AbstractGameApplication application)
            : base(application)
        {

        }

        /// <summary>
        /// Every view is created before the edge menu gets its references and before the input
        /// handlers are registered, and base.Init runs last.
        /// </summary>
        public override void Init()
        {
            MouseOverTextView = CreateView<MouseOverTextView>();
            SpokenTextView = CreateView<SpokenTextView>();
            RetroTextView = CreateView<RetroTextView>();
            DialogView = CreateView<DialogView>();
            InventoryView = CreateView<InventoryView>();
            HotspotView = CreateView<HotspotView>();
            EdgeMenuView = CreateView<EdgeMenuView>();
            OnScreenTextView = CreateView<OnScreenTextView>();
            PartyView = CreateView<PartyView>();

            // The edge menu keeps references to these two views, so they must already exist at
            // this point.
            EdgeMenuView.InventoryView = InventoryView;
            EdgeMenuView.HotspotView = HotspotView;

            RegisterInputActions();

            base.Init();
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            ShowRequiredViews(newState);
        }

        /// <summary>
        /// A full UI block from the current game control overrides the state and hides every view;
        /// with no game control the check is skipped. Ingame shows the in-game views. MainMenu only
        /// disables the edge menu and clears the on-screen text, without hiding anything else. Any
        /// other state hides all views.
        /// </summary>
        private void ShowRequiredViews(ApplicationState newState)
        {
            if (Application.GameControl != null && 
                !Application.GameControl.MayInteract(BlockOperations.FullUiBlock))
            {
                HideAllViews();
                return;
            }

            if (newState == ApplicationState.Ingame)
            {
                EdgeMenuView.Enable();
                EdgeMenuView.Show();
                SpokenTextView.Show();
                RetroTextView.Show();
                OnScreenTextView.Show();
                DialogView.Show();
                // The party view itself decides whether it appears.
                PartyView.ShowIfRequired();
            }
            else if (newState == ApplicationState.MainMenu)
            {
                EdgeMenuView.Disable();
                OnScreenTextView.Clear();
            }
            else
            {
                HideAllViews();
            }

        }

        /// <summary>
        /// Moves the InteractableChanged subscription from the old control to the new one, so only
        /// the current control triggers visibility updates. Once a new control exists, it reapplies
        /// the visibility rules for the current application state.
        /// </summary>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            if (oldContext != null)
                oldControl.InteractableChanged -= OnInteractableChanged;

            if (newContext != null)
                newControl.InteractableChanged += OnInteractableChanged;

            if (newControl != null)
            {
                ShowRequiredViews(Application.ApplicationState);
            }

        }

        private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
        {
            ShowRequiredViews(Application.ApplicationState);
        }

        /// <summary>
        /// Every scene change request closes the inventory, after the base handling has run.
        /// </summary>
        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
            base.OnSceneChangeRequested(request, actions);

            InventoryView.Hide();
        }

        private void RegisterInputActions()
        {
            Application.InputManager.RegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 50);
            Application.InputManager.RegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
            Application.InputManager.RegisterAction(InputAction.InvetoryAction, OnInventoryActionHandler, 50);
            Application.InputManager.RegisterAction(InputAction.HotspotAction, OnHotspotActionHandler, 50);
        }

        /// <summary>
        /// Toggles between Ingame and IngameMenu, but only on activation and not while the book
        /// view blocks, a scene is loading or the curtain is down. It returns false in every case,
        /// even after switching state.
        /// </summary>
        private bool OnEscapeActionHandler(InputAction action, InputManager.InputState inputState, bool handled)
        {
            if (!handled && (Application.ApplicationState == ApplicationState.Ingame || Application.ApplicationState == ApplicationState.IngameMenu))
            {
                if (inputState == InputManager.InputState.Activated && !Application.BookView.IsBlocking() && !Application.SceneManager.IsLoading && !Application.GuiSystem.Curtain.IsDown)
                {
                    if (Application.ApplicationState == ApplicationState.Ingame)
                        Application.SetApplicationState(ApplicationState.IngameMenu);
                    else if (Application.ApplicationState == ApplicationState.IngameMenu)
                        Application.SetApplicationState(ApplicationState.Ingame);
                }
            }
            return false;
        }

        /// <summary>
        /// Only leaves the in-game menu back to Ingame, under the same guards as escape, and it
        /// also always returns false.
        /// </summary>
        protected virtual bool OnBackActionHandler(InputAction action, InputManager.InputState inputState, bool handled)
        {
            if (!handled && Application.ApplicationState == ApplicationState.IngameMenu)
            {
                if (inputState == InputManager.InputState.Activated && !Application.BookView.IsBlocking() && !Application.SceneManager.IsLoading && !Application.GuiSystem.Curtain.IsDown)
                {
                    Application.SetApplicationState(ApplicationState.Ingame);
                }
            }
            return false;
        }

        /// <summary>
        /// On activation while in game, opens the inventory if it is closed and the game control
        /// allows inventory interaction; otherwise it closes it, so a press while inventory use is
        /// blocked still hides it. It then refreshes the edge menu tooltips and the mouse-over
        /// text, and returns true only on this path.
        /// </summary>
        private bool OnInventoryActionHandler(InputAction action, InputManager.InputState inputState, bool handled)
        {
            if (!handled && inputState == InputManager.InputState.Activated)
            {
                if (Application.GameControl != null)
                {
                    if (Application.ApplicationState == ApplicationState.Ingame)
                    {
                        if (!InventoryView.IsActive && Application.GameControl.MayInteract(BlockOperations.Inventory))
                            InventoryView.Show();
                        else
                            InventoryView.Hide();

                        EdgeMenuView.UpdateToolTips();
                        MouseOverTextView.UpdateMouseOverText();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With a controller, the hotspot view toggles on each activation. With other input, it is
        /// shown while the action is held and hidden on deactivation. Once in game with interaction
        /// allowed, the handler returns true for every input state, including ones it ignores.
        /// </summary>
        private bool OnHotspotActionHandler(InputAction action, InputManager.InputState inputState, bool handled)
        {
            if (!handled && Application.ApplicationState == ApplicationState.Ingame)
            {
                if (Application.GameControl != null && Application.GameControl.MayInteract())
                {
                    if (Application.InputManager.IsController())
                    {
                        if (inputState == InputManager.InputState.Activated)
                        {
                            if (!HotspotView.IsActive) HotspotView.Show();
                            else HotspotView.Hide();
                        }
                    }
                    else
                    {
                        if (inputState == InputManager.InputState.Activated)
                        {
                            HotspotView.Show();
                        }
                        else if (inputState == InputManager.InputState.Deactivated)
                        {
                            HotspotView.Hide();
                        }
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
