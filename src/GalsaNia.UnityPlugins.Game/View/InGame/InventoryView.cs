/*
 * Runs the in-game inventory panel: a bag sprite anchored to the bottom-right of the safe frame,
 * holding a paged table of item slots, a close button and next/previous page buttons. Init builds
 * the elements in a fixed order, and OnGameContextChanged moves the subscriptions to the current
 * context's inventory, dialog system and sequence player. Item added and removed events create and
 * destroy slots, which are kept in _slots by asset id. Show and Hide set the requested state
 * (_active), while ShowGui and HideGui control what is actually on screen (_visible), so an open
 * dialog or a blocking sequence can hold the panel back and release it later. Under controller
 * input, ShowGui registers page actions, pick handling and an interaction block, and HideGui
 * removes them again.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using UnityEngine;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class InventoryView : AbstractScreenView
    {
        /// <summary>
        /// The current context's inventory, set and cleared in OnGameContextChanged; its
        /// CurrentItems is read whenever all slots are rebuilt.
        /// </summary>
        private Inventory _inventory = null;
        private GameContext _context = null;
        private UnityGameControl _control = null;

        /// <summary>
        /// Parent chain: the container sits in the safe frame, the background in the container, and
        /// the close, next and previous buttons and the content table in the background; each slot
        /// is a child of the table.
        /// </summary>
        private Container _container = null;
        private GuiSpriteScalable _background = null;
        private Button _close = null;
        private Button _next = null;
        private Button _prev = null;
        private Table _content = null;

        /// <summary>
        /// One slot per asset id. CreateSlot uses Add, so a second slot for an id already present
        /// throws, and RemoveItem indexes directly, so callers check or iterate existing keys
        /// first.
        /// </summary>
        private Dictionary<string, ItemAssetButton> _slots = new Dictionary<string, ItemAssetButton>();

        private ImageAtlas _itemAtlas = null;

        /// <summary>
        /// _active is what Show and Hide last asked for, while _visible is whether ShowGui has
        /// actually put the panel on screen; they differ while a dialog or sequence holds the panel
        /// back.
        /// </summary>
        private bool _active = false;
        private bool _visible = false;
        /// <summary>
        /// Latest values reported by the dialog system and the sequence player, checked before the
        /// panel is shown again.
        /// </summary>
        private bool _dialogSystemActive = false;
        private bool _sequencePlayerBlocking = false;
        /// <summary>
        /// True only while the controller registrations made in ShowGui are in place, so HideGui
        /// undoes exactly what was registered.
        /// </summary>
        private bool _controllerHandlersActive = false;

        /// <summary>
        /// End offset of the fly-in animation that plays when an item is added while the panel is
        /// closed; Hide retargets to it, and OnAddEffectDone resets it to zero.
        /// </summary>
        private float _yPosTarget = 0;
        private float _xPosTarget = 0;
        /// <summary>
        /// Effects of the most recent fly-in, kept so Show and Hide can redirect it while it is
        /// still running; null once it finishes.
        /// </summary>
        private EaseEffect _xPosEffect = null;
        private EaseEaseEffect _yPosEffect = null;
        private EaseEffect _alphaEffect = null;

        /// <summary>
        /// Sizes in unscaled pixels, multiplied by GuiScale and rounded where used. A 64 px item
        /// centred in a 66 px slot leaves a 1 px border on each side.
        /// </summary>
        private const int ITEM_WIDTH = 64;
        private const int ITEM_HEIGHT = 64;
        /// <summary>
        /// Four rows by four columns gives 16 slots per table page.
        /// </summary>
        private const int SLOT_ROWS = 4;
        private const int SLOT_COLUMS = 4;
        private const int SLOT_WIDTH = 66;
        private const int SLOT_HEIGHT = 66;
        private const int SLOT_PADDING = 1;

        /// <summary>
        /// Per-state sprite names looked up in the item atlas and assigned to StateNames of slots
        /// and the close button.
        /// </summary>
        private static string[] SLOT_STATE_NAMES = { "slot_n", "slot_s", "slot_a" };
        private static string[] CLOSE_BUTTON_NAMES = { "bx_n", "bx_s", "bx_a" };

        public InventoryView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory, guiSystem)
        {
        }

        public Button CloseButton
        {
            get { return _close; }
        }

        public int BackgroundScreenWidth
        {
            // Rounds the background's screen width up, so 300.2 gives 301; gives 0 before
            // InitBackground has run.
            get { return (_background == null) ? 0 : Mathf.CeilToInt(_background.ScreenRect.width); }
        }

        public bool IsActive
        {
            get { return _active; }
        }

        /// <summary>
        /// The atlas must come first because InitBackground and InitCloseButton read _itemAtlas,
        /// and the background must exist before the buttons and table, which are parented to it and
        /// take its ZDepth minus one.
        /// </summary>
        public override void Init()
        {
            InitImageAtlas();
            InitContainer();
            InitBackground();
            InitCloseButton();
            InitNavigation();
            InitContent();
        }

        /// <summary>
        /// Controller page action, registered at priority 50 only while the panel is shown with
        /// controller input. It turns the page only on activation and only when there is more than
        /// one page, and returns true for every state. The pick is cleared first, and the table's
        /// OnPageChanged then calls PickFirstPickable on the new page.
        /// </summary>
        private bool OnNextActionHandler(InputAction type, InputManager.InputState state, bool handled)
        {
            if (state == InputManager.InputState.Activated)
            {
                if (_content.HasMultiPages())
                {
                    GuiSystem.ClearPicking();
                    _content.NextPage();
                }
            }
            return true;
        }

        private bool OnPrevActionHandler(InputAction type, InputManager.InputState state, bool handled)
        {
            if (state == InputManager.InputState.Activated)
            {
                if (_content.HasMultiPages())
                {
                    GuiSystem.ClearPicking();
                    _content.PreviousPage();
                }
            }
            return true;
        }

        /// <summary>
        /// Unscaled layout positions read from the property-bound buttons. A zero vector means
        /// nothing has been captured yet, so a later Init keeps the first value instead of reading
        /// one that has already been scaled.
        /// </summary>
        Vector2 _nextButtonDefaultPosition = new Vector2();
        Vector2 _prevButtonDefaultPosition = new Vector2();
        Vector2 _closeButtonDefaultPosition = new Vector2();

        private void InitNavigation()
        {
            // The position is captured before scaling, then set to round(scale × default); a
            // default of (150, 40) at scale 1.5 becomes (225, 60).
            _next = GuiElementFactory.CreatePropertyBound<Button>(Name + "/Next", _background);
            if (_nextButtonDefaultPosition == new Vector2())
                _nextButtonDefaultPosition = new Vector2(_next.X, _next.Y);
            _next.OnClicked += OnNextClickedHandler;
            _next.ZDepth = _background.ZDepth - 1;
            _next.BaseScale = GuiSystem.Application.GuiScale;
            _next.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _nextButtonDefaultPosition.x);
            _next.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _nextButtonDefaultPosition.y);

            // Same capture and scaling as the next button.
            _prev = GuiElementFactory.CreatePropertyBound<Button>(Name + "/Prev", _background);
            if (_prevButtonDefaultPosition == new Vector2())
                _prevButtonDefaultPosition = new Vector2(_prev.X, _prev.Y);
            _prev.OnClicked += OnPrevClickedHandler;
            _prev.ZDepth = _background.ZDepth - 1;
            _prev.BaseScale = GuiSystem.Application.GuiScale;
            _prev.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _prevButtonDefaultPosition.x);
            _prev.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _prevButtonDefaultPosition.y);
        }

        private void InitImageAtlas()
        {
            // All sprites of this view (bag, slots, close button) come from this atlas.
            _itemAtlas = GuiSystem.GetImageAtlas(Name + "/inventory");
        }

        private void InitContainer()
        {
            // Bottom anchor and bottom origin together with right anchor and right origin pin the
            // bag to the bottom-right corner of the safe frame.
            _container = GuiElementFactory.Create<Container>(Name + "/Container", GuiSystem.SafeFrame);
            _container.VAnchor = Container.VerticalAlignment.Bottom;
            _container.VOrigin = Container.VerticalAlignment.Bottom;
            _container.HAnchor = Container.HorizontalAlignment.Right;
            _container.HOrigin = Container.HorizontalAlignment.Right;

            UpdateContainerPosition();
        }

        private void UpdateContainerPosition()
        {
            // Shifts the container by 100 minus the scaled 100, with the cast truncating: scale 1
            // gives 0, scale 1.5 gives -50, scale 0.75 gives 25.
            _container.Y = 100 - (int)(100 * GuiSystem.Application.GuiScale);
        }

        private void InitBackground()
        {
            // The bag fades in and out over 0.5 s, starts hidden and unclickable, and reports
            // finished effects so the close button and items are hidden only after the fade-out
            // completes.
            _background = new GuiSpriteScalable(GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/Background", _container), true);
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.TextureAtlas = _itemAtlas.Atlas;
            _background.SourceRegion = _itemAtlas.GetSourceRect("bag");
            _background.Visible = false;
            _background.Clickable = false;
            _background.OnEffectDone += OnBackgroundHideDoneHandler;
            _background.BaseScale = GuiSystem.Application.GuiScale;
        }

        private void InitCloseButton()
        {
            // Captured and scaled the same way as the navigation buttons; it starts hidden and is
            // shown only on the mouse path of ShowGui.
            _close = GuiElementFactory.CreatePropertyBound<Button>(Name + "/CloseButton", _background);
            if (_closeButtonDefaultPosition == new Vector2())
                _closeButtonDefaultPosition = new Vector2(_close.X, _close.Y);
            _close.StateNames = CLOSE_BUTTON_NAMES;
            _close.ImageAtlas = _itemAtlas;
            _close.ZDepth = _background.ZDepth - 1;
            _close.Visible = false;
            _close.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _closeButtonDefaultPosition.x);
            _close.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _closeButtonDefaultPosition.y);
            _close.BaseScale = GuiSystem.Application.GuiScale;
        }

        private void InitContent()
        {
            // The table sits at (21, 62) unscaled inside the bag and spans 66 px per column and
            // row: 264×264 at scale 1, 396×396 at scale 1.5, where the 1 px padding rounds to 2.
            _content = GuiElementFactory.CreatePropertyBound<Table>(Name + "/Content", _background);
            _content.X = Mathf.RoundToInt(21 * GuiSystem.Application.GuiScale);
            _content.Y = Mathf.RoundToInt(62 * GuiSystem.Application.GuiScale);
            _content.Colums = SLOT_COLUMS;
            _content.Rows = SLOT_ROWS;
            _content.Padding = Mathf.RoundToInt(SLOT_PADDING * GuiSystem.Application.GuiScale);
            _content.Width = Mathf.RoundToInt(SLOT_WIDTH * _content.Colums * GuiSystem.Application.GuiScale);
            _content.Height = Mathf.RoundToInt(SLOT_HEIGHT * _content.Rows * GuiSystem.Application.GuiScale);
        }

        /// <summary>
        /// Redirects only effects that are still running, each over 0.5 s. Show passes (0, 0, 1) to
        /// send a flying item to its slot centre at full opacity, and Hide passes the stored
        /// off-panel target with alpha 0; with no fly-in running nothing changes.
        /// </summary>
        private void ChangeTaget(float x, float y, float a)
        {
            if (_xPosEffect != null && _xPosEffect.IsActive()) _xPosEffect.ChangeTarget(x, 0.5f);
            if (_yPosEffect != null && _yPosEffect.IsActive()) _yPosEffect.ChangeTarget(y, 0.5f);
            if (_alphaEffect != null && _alphaEffect.IsActive()) _alphaEffect.ChangeTarget(a, 0.5f);

        }

        /// <summary>
        /// _active is set first because UpdateNavButtons reads it. If ShowGui returns early because
        /// a dialog is open, _active still stays true, so the dialog and sequence handlers can show
        /// the panel later.
        /// </summary>
        public override void Show()
        {
            _active = true;
            UpdateNavButtons();
            ShowGui();
            ChangeTaget(0, 0, 1);
        }

        private void ShowGui()
        {
            // Already showing, or a dialog holds the panel back.
            if (_visible || _dialogSystemActive)
                return;

            _visible = true;
            _content.ItemsVisible = true;
            _content.ItemsPickable = true;
            _content.Refresh();
            _background.Show(false);
            // With controller input the buttons and bag are not pickable; selection moves across
            // slots instead.
            _next.Pickable = !GuiSystem.IsControllerInput();
            _prev.Pickable = !GuiSystem.IsControllerInput();
            _close.Pickable = !GuiSystem.IsControllerInput();
            _background.Pickable = !GuiSystem.IsControllerInput();

            // The controller path picks a slot, blocks game interaction, takes page actions at
            // priority 50, closes on a hand item change and picks again after a page change. It
            // returns before showing the close button, so that button stays hidden under
            // controller input.
            if (GuiSystem.IsControllerInput())
            {
                PickFirstPickable();
                _controllerHandlersActive = true;
                _control.BlockInteraction(BlockOperations.Inventory);
                GuiSystem.Application.InputManager.RegisterAction(InputAction.NextAction, OnNextActionHandler, 50);
                GuiSystem.Application.InputManager.RegisterAction(InputAction.PreviousAction, OnPrevActionHandler, 50);
                GuiSystem.Context.HandItemChanged += OnHandItemChanged;
                _content.OnPageChanged += PickFirstPickable;
                return;
            }
            _close.Show(false);
        }

        /// <summary>
        /// Clears the current pick, then picks the first pickable slot on the current page whose
        /// item is not the one in hand. If none qualifies, nothing remains picked.
        /// </summary>
        private void PickFirstPickable()
        {
            GuiSystem.ClearPicking();
            foreach (AbstractGuiElement child in _content.CurrentItems)
            {
                if (child is IInteractable && (child as IInteractable).IsPickable())
                {
                    if (child is ItemAssetButton && (child as ItemAssetButton).ItemAsset != _context.HandItem)
                    {
                        GuiSystem.PickDrawable(child as ItemAssetButton);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Screen-space centre of the item's slot, or (0, 0) when the id has no slot. Reads
        /// asset.Id, so the asset must not be null.
        /// </summary>
        public Vector2 GetItemSlotPosition(ItemAsset asset)
        {
            ItemAssetButton slot;
            if (_slots.TryGetValue(asset.Id, out slot))
            {
                return slot.ScreenRect.center;
            }
            return new Vector2(0, 0);
        }

        /// <summary>
        /// Subscribed only on the controller path; taking an item into hand closes the panel, while
        /// putting it away (NewItem null) leaves it open.
        /// </summary>
        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            if (_visible && args.NewItem != null)
            {
                Hide();
            }
        }

        /// <summary>
        /// _active and item picking are cleared even when HideGui returns early; then any running
        /// fly-in is sent to its off-panel target and faded out.
        /// </summary>
        public override void Hide()
        {
            _active = false;
            _content.ItemsPickable = false;
            HideGui();
            ChangeTaget(_xPosTarget, _yPosTarget, 0);
        }

        /// <summary>
        /// Removes the controller registrations with the same priority they were added with and
        /// starts the background fade-out. _active is left alone, so a dialog closing can show the
        /// panel again.
        /// </summary>
        private void HideGui()
        {
            if (!_visible)
                return;

            _visible = false;
            if (_controllerHandlersActive)
            {
                _controllerHandlersActive = false;
                _control.UnblockInteraction(BlockOperations.Inventory);
                GuiSystem.Application.InputManager.UnRegisterAction(InputAction.NextAction, OnNextActionHandler, 50);
                GuiSystem.Application.InputManager.UnRegisterAction(InputAction.PreviousAction, OnPrevActionHandler, 50);
                GuiSystem.Context.HandItemChanged -= OnHandItemChanged;
                _content.OnPageChanged -= PickFirstPickable;
                GuiSystem.ClearPicking();
            }
            _background.Hide(false);
        }

        private void OnBackgroundHideDoneHandler(object sender, ItemEventArgs<string> args)
        {
            // Only the end of the hide fade hides the close button and items; the end of the show
            // fade changes nothing here.
            if (args.Value == "hide")
            {
                _close.Hide(false);
                _content.ItemsVisible = false;
            }
        }

        /// <summary>
        /// Keeps the new context and control and moves all six subscriptions from the old context
        /// to the new one, so events from a replaced context no longer reach this view. _inventory
        /// follows the context and is null when there is none.
        /// </summary>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            _context = newContext;
            _control = newControl;
            if (oldContext != null)
            {
                oldContext.HandItemChanged -= OnHandItemChangedHandler;
                oldContext.DialogSystem.ActiveChanged -= OnDialogSystemActiveChangedHandler;
                oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
                oldContext.Inventory.ItemAdded -= OnItemAddedHandler;
                oldContext.Inventory.ItemRemoved -= OnItemRemovedHandler;
                oldContext.Inventory.InventoryCharacterChanged -= OnInventoryCharacterChangedHandler;
                _inventory = null;
            }
            if (newContext != null)
            {
                newContext.HandItemChanged += OnHandItemChangedHandler;
                newContext.DialogSystem.ActiveChanged += OnDialogSystemActiveChangedHandler;
                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
                newContext.Inventory.ItemAdded += OnItemAddedHandler;
                newContext.Inventory.ItemRemoved += OnItemRemovedHandler;
                newContext.Inventory.InventoryCharacterChanged += OnInventoryCharacterChangedHandler;
                _inventory = newContext.Inventory;
            }
        }

        private void OnInventoryCharacterChangedHandler(object sender, System.EventArgs args)
        {
            // Keys are copied first because RemoveItem deletes from _slots, and changing a
            // Dictionary while enumerating it throws. Slots are then re-created in CurrentItems
            // order.
            string[] keys = _slots.Keys.ToArray();
            foreach (string id in keys)
            {
                RemoveItem(id);
            }
            foreach (ItemAsset itemAsset in _inventory.CurrentItems)
            {
                ItemAssetButton slot;
                GuiSprite item;
                AddItem(itemAsset, out slot, out item);
            }
            UpdateNavButtons();
        }

        /// <summary>
        /// A slot is always created; the animation and page jump run only in the Ingame application
        /// state.
        /// </summary>
        private void OnItemAddedHandler(object sender, AssetEventArgs args)
        {
            ItemAsset itemAsset = args.Asset as ItemAsset;
            ItemAssetButton slot;
            GuiSprite item;

            AddItem(itemAsset, out slot, out item);

            // INFO: only make this effect ingame (not in the editor)
            if (GuiElementFactory.Application.ApplicationState == ApplicationState.Ingame)
            {
                // Jumps to the last page when the slots no longer fit up to the current page: on
                // page 0 with 16 per page, the 17th item gives 17 > 16.
                if (_slots.Count > (_content.CurrentPage + 1) * _content.Rows * _content.Colums)
                    _content.SetPage(_content.Pages - 1, true);

                if (_active)
                {
                    // Panel open: the sprite grows from zero to ITEM_WIDTH × ITEM_HEIGHT and fades
                    // in over 0.5 s.
                    item.AddEffect("add", new EaseEffect("Width", 0, ITEM_WIDTH, 0.5f));
                    item.AddEffect("add", new EaseEffect("Height", 0, ITEM_HEIGHT, 0.5f));
                    item.AddEffect("add", EffectFactory.AlphaFadeIn(0.5f));
                    item.StartEffect("add");
                }
                else
                {
                    // Panel closed: (x, y) is the offset from the slot to the table centre. With a
                    // table width of 264, a slot at X 66 and a width of 66, x = 132 − 66 − 33 =
                    // 33. X eases from x − 200 to x over 1 s; Y gets y + 50 and y − 200 with 0.5
                    // s, then y + 50 and the target y + 180 with 1 s; alpha fades out over 1.5 s.
                    // The effects are stored so a Show during the flight can redirect them to the
                    // slot.
                    int x = _content.Width / 2 - slot.X - slot.Width / 2;
                    int y = _content.Height / 2 - slot.Y - slot.Height / 2;
                    _xPosTarget = x;
                    _yPosTarget = y + 180;
                    _xPosEffect = new EaseEffect("X", x - 200, _xPosTarget, 1f);
                    item.AddEffect("add", _xPosEffect);
                    _yPosEffect = new EaseEaseEffect("Y", y + 50, y - 200, 0.5f, y + 50, _yPosTarget, 1f);
                    item.AddEffect("add", _yPosEffect);
                    _alphaEffect = EffectFactory.AlphaFadeOut(1.5f);
                    item.AddEffect("add", _alphaEffect);
                    item.StartEffect("add");
                    item.Visible = true;
                }
                // Added on both paths; OnAddEffectDone removes it again after one run.
                item.OnEffectDone += OnAddEffectDone;
            }
            UpdateNavButtons();
        }

        /// <summary>
        /// Replaces the icon on the item sprite, the first child AddItem placed in the slot. The
        /// subscription is made in AddItem and removed in RemoveItem.
        /// </summary>
        private void OnAssetItemVisualStateChanged(object sender, System.EventArgs args)
        {
            if (sender is ItemAsset)
            {
                ItemAsset itemAsset = sender as ItemAsset;
                GuiSprite item = _slots[itemAsset.Id].Children.First() as GuiSprite;
                item.TextureAtlas = GuiSystem.GetInventoryIcon(itemAsset);
            }
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            // Only a GUI scale change matters here. The Init formulas are applied again, and all
            // slots are rebuilt because slot and item sizes are fixed when they are created; keys
            // are copied first for the same reason as in the character-change handler.
            if (oldConfig.GUIScale != newConfig.GUIScale)
            {
                _background.BaseScale = GuiSystem.Application.GuiScale;
                _close.BaseScale = GuiSystem.Application.GuiScale;
                _close.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _closeButtonDefaultPosition.x);
                _close.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _closeButtonDefaultPosition.y);
                _next.BaseScale = GuiSystem.Application.GuiScale;
                _next.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _nextButtonDefaultPosition.x);
                _next.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _nextButtonDefaultPosition.y);
                _prev.BaseScale = GuiSystem.Application.GuiScale;
                _prev.X = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _prevButtonDefaultPosition.x);
                _prev.Y = Mathf.RoundToInt(GuiSystem.Application.GuiScale * _prevButtonDefaultPosition.y);
                _content.X = Mathf.RoundToInt(21 * GuiSystem.Application.GuiScale);
                _content.Y = Mathf.RoundToInt(62 * GuiSystem.Application.GuiScale);
                _content.Padding = Mathf.RoundToInt(SLOT_PADDING * GuiSystem.Application.GuiScale);
                _content.Width = Mathf.RoundToInt(SLOT_WIDTH * _content.Colums * GuiSystem.Application.GuiScale);
                _content.Height = Mathf.RoundToInt(SLOT_HEIGHT * _content.Rows * GuiSystem.Application.GuiScale);
                UpdateContainerPosition();
                string[] keys = _slots.Keys.ToArray();
                foreach (string id in keys)
                {
                    RemoveItem(id);
                }
                foreach (ItemAsset itemAsset in _inventory.CurrentItems)
                {
                    ItemAssetButton slot;
                    GuiSprite item;
                    AddItem(itemAsset, out slot, out item);
                }
                UpdateNavButtons();
            }
        }

        /// <summary>
        /// Subscribes to icon changes, creates the slot and places a centred, non-pickable item
        /// sprite in it, so picks land on the slot. The sprite is visible only while the panel is
        /// requested open, and the out parameters let OnItemAddedHandler animate it.
        /// </summary>
        private void AddItem(ItemAsset itemAsset, out ItemAssetButton slot, out GuiSprite item)
        {
            itemAsset.VisualStateChanged += OnAssetItemVisualStateChanged;
            slot = CreateSlot(itemAsset.Id);
            slot.SetItemAsset(itemAsset);
            item = GuiElementFactory.Create<GuiSprite>(Name + "/Item(" + itemAsset.Id + ")", slot);
            item.Pickable = false;
            item.Visible = _active;
            item.VAnchor = Container.VerticalAlignment.Center;
            item.VOrigin = Container.VerticalAlignment.Center;
            item.HAnchor = Container.HorizontalAlignment.Center;
            item.HOrigin = Container.HorizontalAlignment.Center;
            item.ZDepth = slot.ZDepth - 1;
            item.TextureAtlas = GuiSystem.GetInventoryIcon(itemAsset);
            item.Width = Mathf.RoundToInt(ITEM_WIDTH * GuiSystem.Application.GuiScale);
            item.Height = Mathf.RoundToInt(ITEM_HEIGHT * GuiSystem.Application.GuiScale);
        }

        private void UpdateNavButtons()
        {
            // Page buttons are shown and pickable only when there is more than one page and the
            // panel is requested open; with 16 slots per page, the 17th item is the first to make
            // them appear.
            bool visible = (_content.Pages > 1 && _active);
            _next.Visible = visible;
            _next.Pickable = visible;
            _prev.Visible = visible;
            _prev.Pickable = visible;
        }

        /// <summary>
        /// Ends a one-shot add animation. The fly-in state is cleared so later Show or Hide calls
        /// have nothing to redirect, the sprite's visibility follows _visible, it snaps back to the
        /// slot centre, and both the effect group and this handler are removed.
        /// </summary>
        private void OnAddEffectDone(object sender, ItemEventArgs<string> args)
        {
            GuiSprite item = sender as GuiSprite;
            _xPosTarget = 0;
            _yPosTarget = 0;
            _xPosEffect = null;
            _yPosEffect = null;
            _alphaEffect = null;
            item.Visible = _visible;
            item.X = 0;
            item.Y = 0;
            item.RemoveEffectGroup(args.Value);
            item.OnEffectDone -= OnAddEffectDone;
        }

        /// <summary>
        /// The slot joins the table, which is refreshed, before it is sized; both its size and
        /// DefaultSize are 66 px scaled. It is not clickable, and registering the id throws if that
        /// id already has a slot.
        /// </summary>
        private ItemAssetButton CreateSlot(string assetId)
        {
            ItemAssetButton slot = GuiElementFactory.Create<ItemAssetButton>(Name + "/Slot(" + assetId + ")", _content);
            _content.AddItem(slot);
            _content.Refresh();
            slot.StateNames = SLOT_STATE_NAMES;
            slot.ImageAtlas = _itemAtlas;
            slot.Width = Mathf.RoundToInt(SLOT_WIDTH * GuiSystem.Application.GuiScale);
            slot.Height = Mathf.RoundToInt(SLOT_HEIGHT * GuiSystem.Application.GuiScale);
            slot.DefaultSize = new Vector2(Mathf.RoundToInt(SLOT_WIDTH * GuiSystem.Application.GuiScale), Mathf.RoundToInt(SLOT_HEIGHT * GuiSystem.Application.GuiScale));
            slot.ZDepth = _background.ZDepth - 1;
            slot.Clickable = false;
            _slots.Add(assetId, slot);
            return slot;
        }

        /// <summary>
        /// Subscribed for the whole context, whatever the input. The old hand item's slot is
        /// unselected and, with a controller and nothing picked, picked so focus returns to it; the
        /// new hand item's slot is selected and the pick moves to the first slot not holding the
        /// hand item.
        /// </summary>
        private void OnHandItemChangedHandler(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            ItemAsset oldItem = args.OldItem;
            ItemAsset newItem = args.NewItem;

            if (oldItem != null && _slots.ContainsKey(oldItem.Id))
            {
                _slots[oldItem.Id].Unselect();
                if (GuiSystem.IsControllerInput() && !GuiSystem.HasPicks())
                    GuiSystem.PickDrawable(_slots[oldItem.Id]);
            }

            if (newItem != null && _slots.ContainsKey(newItem.Id))
            {
                _slots[newItem.Id].Select();
                if (GuiSystem.IsControllerInput())
                    PickFirstPickable();
            }
        }

        private void OnItemRemovedHandler(object sender, AssetEventArgs args)
        {
            // Only ids with a slot are removed; the table is refreshed in every case.
            string id = args.Asset.Id;
            if (_slots.ContainsKey(id))
            {
                RemoveItem(id);
            }
            _content.Refresh();
        }

        /// <summary>
        /// The indexer throws for an unknown id, so callers check _slots or iterate its own keys.
        /// </summary>
        private void RemoveItem(string assetId)
        {
            ItemAssetButton slot = _slots[assetId];
            if (slot.ItemAsset != null)
                slot.ItemAsset.VisualStateChanged -= OnAssetItemVisualStateChanged;
            // With a controller, a picked slot being removed hands the pick to the item just
            // before it: idx is decremented before the compare, so for idx 3 the third item (index
            // 2) is picked. A slot at index 0 passes the pick to nothing.
            if (GuiSystem.IsControllerInput() && GuiSystem.HasPicks() && GuiSystem.IsPicked(slot))
            {
                int idx = _content.IndexOf(slot);
                if (idx > 0)
                {
                    foreach (Drawable child in _content.Items)
                    {
                        idx--;
                        if (idx == 0)
                        {
                            GuiSystem.PickDrawable(child);
                            break;
                        }
                    }
                }
            }
            // The slot leaves the table first, then its drawable children (the item sprite) and
            // the slot itself are destroyed, and finally its entry is dropped from _slots.
            _content.RemoveItem(slot);
            foreach (Container child in slot.Children)
            {
                if (child is Drawable)
                    GuiElementFactory.Destroy(child as Drawable);
            }
            GuiElementFactory.Destroy(slot);
            _slots.Remove(assetId);
        }

        /// <summary>
        /// Acts only while the panel is requested open. When a dialog opens, a controller gets a
        /// full Hide, which clears _active so the panel stays closed, while the mouse path only
        /// hides the GUI so it returns when the dialog ends, unless a sequence is blocking.
        /// </summary>
        private void OnDialogSystemActiveChangedHandler(object sender, DialogSystemActiveChangedEventArgs e)
        {
            _dialogSystemActive = e.Active;
            if (_active)
            {
                if (_dialogSystemActive)
                {
                    if (GuiSystem.IsControllerInput()) Hide();
                    else HideGui();
                }
                else if (!_sequencePlayerBlocking)
                {
                    ShowGui();
                }
            }
        }

        /// <summary>
        /// While the sequence player blocks, the bag cannot be clicked. When blocking ends with no
        /// dialog open and the panel requested open, it is shown again; the start of blocking does
        /// not hide it.
        /// </summary>
        private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            _sequencePlayerBlocking = e.Blocking;
            _background.Clickable = !e.Blocking;
            if (_active && !_sequencePlayerBlocking && !_dialogSystemActive)
            {
                ShowGui();
            }
        }

        /// <summary>
        /// Mouse paging has no page-count check or pick clearing; these buttons are only visible
        /// when there is more than one page.
        /// </summary>
        private void OnNextClickedHandler(object sender, System.EventArgs args)
        {
            _content.NextPage();
        }

        private void OnPrevClickedHandler(object sender, System.EventArgs args)
        {
            _content.PreviousPage();
        }

        /// <summary>
        /// True while the pointer hovers the bag sprite, which covers the whole panel.
        /// </summary>
        public bool MouseOverInventory()
        {
            return GuiSystem.IsHovered(_background);
        }
    }
}
