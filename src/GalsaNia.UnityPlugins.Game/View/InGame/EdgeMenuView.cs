/*
 * Builds and drives the in-game corner menu: a container anchored bottom-right in the small safe
 * frame holds menu, inventory and hotspots buttons, and two screen sprites form side or top/bottom
 * borders. Enable and Disable gate whether the buttons may show. Dialog and blocking-sequence
 * events from the current game context hide or reshow them. The InventoryView and HotspotView
 * setters must be assigned before Init, because button setup and tooltips read those views. Button
 * scales follow the GUI scale and are refreshed when the config's GUIScale changes.
 */
using System;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using UnityEngine;
using Screen = UnityEngine.Screen;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class EdgeMenuView : AbstractScreenView
    {
        #region Private constants

        private const float FADE_IN_TIME = 0.3f;
        private const float FADE_OUT_TIME = 0.3f;

        #endregion

        #region Private members

        /// <summary>
        /// Starts true, so Show has no effect until Hide has set it false at least once.
        /// </summary>
        private bool _visible = true;
        private bool _active = false;

        /// <summary>
        /// Copies of the dialog system's active state and the sequence player's blocking state,
        /// kept by the handlers below and checked together before reshowing.
        /// </summary>
        private bool _dialogSystemActive = false;
        private bool _sequencePlayerBlocking = false;

        private Container _container = null;
        private Button _menu = null;
        private Button _inventory = null;
        private GuiSpriteScalable _hotspots = null;

        private GuiSprite _inventoryAction = null;
        private GuiSprite _menuAction = null;

        private InventoryView _inventoryView = null;
        private HotspotView _hotspotView = null;

        private GuiSprite _border1 = null;
        private GuiSprite _border2 = null;

        #endregion

        public EdgeMenuView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem) { }

        #region Public properties

        public Container Container
        {
            get { return _container; }
        }

        public InventoryView InventoryView
        {
            set { _inventoryView = value; }
        }

        public HotspotView HotspotView
        {
            set { _hotspotView = value; }
        }

        #endregion

        #region Public methods

        public override void Init()
        {
            // The container must exist before the buttons parent to it. Each action sprite is
            // created after its button, taking that button as parent and its ZDepth minus one.
            // UpdateControllerGui then needs both action sprites.
            InitContainer();
            InitMenuButton();
            InitInventoryButton();
            InitHotspotsButton();

            InitInventoryAction();
            InitMenuAction();

            InitBorders();

            UpdateControllerGui();
            UpdateToolTips();
        }

        public void Enable()
        {
            _active = true;
        }

        /// <summary>
        /// Hides at once, whereas Enable does not show; a later Show, for example from a dialog or
        /// sequence event, is needed.
        /// </summary>
        public void Disable()
        {
            _active = false;
            Hide();
        }

        #endregion

        #region Private methods

        private void UpdateControllerGui()
        {
            // With controller input the action sprites are attached to their buttons; otherwise
            // they are detached by clearing Parent.
            if (GuiSystem.IsControllerInput())
            {
                _menuAction.Parent = _menu;
                _inventoryAction.Parent = _inventory;
            }
            else
            {
                _menuAction.Parent = null;
                _inventoryAction.Parent = null;
            }
        }

        private void InitContainer()
        {
            _container = GuiElementFactory.CreatePropertyBound<Container>(Name + "/Container", GuiSystem.SmallSafeFrame);
            UpdateContainerScale();
        }

        private void UpdateContainerScale()
        {
            // Size grows linearly with GuiScale; for example, a scale of 1.5 gives 375 by 144,
            // truncated to int.
            _container.Width = (int)(250f * GuiSystem.Application.GuiScale);
            _container.Height = (int)(96f * GuiSystem.Application.GuiScale);

            _container.VAnchor = Container.VerticalAlignment.Bottom;
            _container.VOrigin = Container.VerticalAlignment.Bottom;
            _container.HAnchor = Container.HorizontalAlignment.Right;
            _container.HOrigin = Container.HorizontalAlignment.Right;
        }

        private void InitMenuButton()
        {
            _menu = GuiElementFactory.CreatePropertyBound<Button>(Name + "/MenuButton", _container);
            _menu.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_IN_TIME));
            _menu.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_OUT_TIME));
            // One less than the in-game layer depth, so the buttons sit at a different depth from
            // the borders, which use the layer depth itself.
            _menu.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 1;
            _menu.OnClicked += new EventHandler(OnMenuButtonClickedHandler);
            _menu.BaseScale = GuiSystem.Application.GuiScale;
        }

        private void InitMenuAction()
        {
            _menuAction = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/MenuAction", _menu);
            _menuAction.ZDepth = _menu.ZDepth - 1;
        }

        private void InitInventoryButton()
        {
            _inventory = GuiElementFactory.CreatePropertyBound<Button>(Name + "/InventoryButton", _container);
            _inventory.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_IN_TIME));
            _inventory.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_OUT_TIME));
            _inventory.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 1;
            _inventory.OnClicked += new EventHandler(OnInventoryButtonClickedHandler);

            // The inventory view's own close button shares this handler and toggles the same way,
            // so _inventoryView must already be assigned here.
            _inventoryView.CloseButton.OnClicked += new EventHandler(OnInventoryButtonClickedHandler);

            _inventory.BaseScale = GuiSystem.Application.GuiScale;
        }

        private void InitInventoryAction()
        {
            _inventoryAction = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/InventoryAction", _inventory);
            _inventoryAction.ZDepth = _inventory.ZDepth - 1;
        }

        private void InitHotspotsButton()
        {
            // Hotspots is a sprite wrapped in GuiSpriteScalable rather than a Button, yet it takes
            // click handlers and show/hide effects the same way.
            _hotspots = new GuiSpriteScalable(GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/HotspotsButton", _container), true);
            _hotspots.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_IN_TIME));
            _hotspots.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_OUT_TIME));
            _hotspots.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 1;
            _hotspots.OnClicked += new EventHandler(OnHotspotsButtonClickedHandler);
            _hotspots.BaseScale = GuiSystem.Application.GuiScale;
        }

        private void InitBorders()
        {
            _border1 = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/Border1", GuiSystem.Screen);
            _border2 = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/Border2", GuiSystem.Screen);

            _border1.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _border2.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);

            string aspectRatio = GuiSystem.Application.Config.GetCurrentAspectRatio();

            // Width is the reference height scaled by the screen's aspect ratio, so borders are
            // computed in reference units; for example, reference height 1080 on a 2560 by 1080
            // screen gives width 2560.
            var width = GuiSystem.Settings.ReferenceHeight * Screen.width / Screen.height;
            var height = GuiSystem.Settings.ReferenceHeight;

            // Config supplies the border fractions for the current aspect ratio; each product is
            // truncated and one unit added, so a fraction of 0.125 with width 2560 gives 321.
            int borderWidth = (int)(Config.GetBorderWidth(aspectRatio) * width) + 1;
            int borderHeight = (int)(Config.GetBorderHeight(aspectRatio) * height) + 1;

            // Wider borders give two full-height bars at the left and right edges, and taller ones
            // give full-width bars at the top and bottom. Equal sizes hide both bars, which covers
            // two zero fractions, since both sizes are then 1.
            if (borderWidth > borderHeight)
            {
                _border1.X = 0;
                _border1.Width = borderWidth;
                _border1.Y = 0;
                _border1.Height = height ;

                _border2.X = width - borderWidth;
                _border2.Width = borderWidth;
                _border2.Y = 0;
                _border2.Height = height;

                _border1.Visible = true;
                _border2.Visible = true;
            }
            else if (borderWidth < borderHeight)
            {
                _border1.X = 0;
                _border1.Width = width;
                _border1.Y = 0;
                _border1.Height = borderHeight;

                _border2.X = 0;
                _border2.Width = width;
                _border2.Y = height - borderHeight;
                _border2.Height = borderHeight;

                _border1.Visible = true;
                _border2.Visible = true;
            }
            else
            {
                _border1.Visible = false;
                _border2.Visible = false;
            }
        }

        private void OnMenuButtonClickedHandler(object sender, EventArgs args)
        {
            // Switches the application to IngameMenu only when MayTriggerAction allows it.
            if (MayTriggerAction())
                GuiSystem.Application.SetApplicationState(ApplicationState.IngameMenu);
        }

        private void OnInventoryButtonClickedHandler(object sender, EventArgs args)
        {
            if (!_inventoryView.IsActive)
                _inventoryView.Show();
            else
                _inventoryView.Hide();

            UpdateToolTips();
        }

        private void OnHotspotsButtonClickedHandler(object sender, EventArgs args)
        {
            // The hotspot view opens only if the game control currently permits interaction; any
            // click while it is active, or while interaction is refused, hides it.
            if (!_hotspotView.IsActive && GuiSystem.Control.MayInteract())
                _hotspotView.Show();
            else
                _hotspotView.Hide();
        }

        internal void UpdateToolTips()
        {
            // The tooltip names what a click would do: close while the inventory is open, open
            // while it is closed.
            _inventory.ToolTipLocaKey = (_inventoryView.IsActive ? "inventory_close" : "inventory_open");
        }

        #endregion

        #region Event handling

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Unsubscribes from the old context before subscribing to the new one, so a replaced
            // context's events stop reaching this view; either context may be null.
            if (oldContext != null)
            {
                oldContext.DialogSystem.ActiveChanged -= new DialogSystem.DialogSystemActiveChanged(OnDialogSystemActiveChanged);
                oldContext.SequencePlayer.BlockingChanged -= new ActionSequencePlayer.SequencePlayerBlockingChanged(OnSequencePlayerBlockingChanged);
            }

            if (newContext != null)
            {
                newContext.DialogSystem.ActiveChanged += new DialogSystem.DialogSystemActiveChanged(OnDialogSystemActiveChanged);
                newContext.SequencePlayer.BlockingChanged += new ActionSequencePlayer.SequencePlayerBlockingChanged(OnSequencePlayerBlockingChanged);
            }
        }

        private void OnDialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e)
        {
            _dialogSystemActive = e.Active;

            // A dialog hides the buttons at once; when it ends they return only if no sequence is
            // blocking.
            if (_dialogSystemActive) Hide();
            else if (!_sequencePlayerBlocking) Show();
        }

        private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            _sequencePlayerBlocking = e.Blocking;

            // The start of blocking does not hide anything here; only the end of blocking, with no
            // dialog active, reshows the buttons.
            if (!_sequencePlayerBlocking && !_dialogSystemActive) Show();
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            // Only a changed GUIScale resizes the container and rescales the three buttons.
            if (oldConfig.GUIScale != newConfig.GUIScale)
            {
                UpdateContainerScale();
                _menu.BaseScale = GuiSystem.Application.GuiScale;
                _inventory.BaseScale = GuiSystem.Application.GuiScale;
                _hotspots.BaseScale = GuiSystem.Application.GuiScale;
            }
        }

        #endregion

        #region Public overrides

        public override void Show()
        {
            // Requires the view to be enabled, currently hidden and free of dialogs; the blocking
            // flag is checked only by the callers above. Under controller input the menu and
            // inventory buttons are made unpickable.
            if (_active && !_visible && !_dialogSystemActive)
            {
                _menu.Show(false);
                _inventory.Show(false);
                _hotspots.Show(false);

                _menu.Pickable = !GuiSystem.IsControllerInput();
                _inventory.Pickable = !GuiSystem.IsControllerInput();

                _visible = true;
            }
        }

        public override void Hide()
        {
            // Guarded by _visible, so repeated calls, such as from Disable and a dialog start, run
            // the hide effects only once.
            if (_visible)
            {
                _menu.Hide(false);
                _inventory.Hide(false);
                _hotspots.Hide(false);

                _visible = false;
            }
        }

        #endregion

        #region User interaction

        public bool MouseOverInventoryButton() { return GuiSystem.IsHovered(_inventory); }

        #endregion
    }
}
