/*
 * Keeps a set of on-screen touch markers, one TouchFocusItem per item asset, each tracking its
 * item's screen hotspot. AddItem creates and shows markers, OnUpdate moves every unfocused marker
 * to its hotspot each frame, and OnLateUpdate prunes a marker once its Update returns false.
 * FocusItem pins one marker at the pointer. Scene and context changes drop all markers, and a
 * change of hand item refreshes each marker's interaction mode. The sprites built in Init are
 * exposed as properties and the icons through GetInteractionIcon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.View
{
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class TouchPickingView : AbstractApplicationComponent
    {
        private GuiSprite _basePickingSprite;
        public GuiSprite BasePickingSprite
        {
            get { return _basePickingSprite; }
        }

        private GuiSprite _pickingCircleBackground;
        public GuiSprite PickingCircleBackground
        {
            get { return _pickingCircleBackground; }
        }

        private GuiSprite _mainPickingSpriteBackground;
        public GuiSprite MainPickingSpriteBackground
        {
            get { return _mainPickingSpriteBackground; }
        }

        private GuiSprite _secondaryPickingSpriteBackground;
        public GuiSprite SecondaryPickingSpriteBackground
        {
            get { return _secondaryPickingSpriteBackground; }
        }

        private Dictionary<InteractionMode, Texture> _interactionIcons;
 		/// <summary>
 		/// The item pinned at the pointer; OnUpdate skips it so hotspot tracking does not move it.
 		/// </summary>
 		private ItemAsset _focusItem = null;

        private Dictionary<ItemAsset, TouchFocusItem> _items;

        public IEnumerable<ItemAsset> Items
        {
            get { return _items.Keys; }
        }

        public TouchPickingView(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            _items = new Dictionary<ItemAsset, TouchFocusItem>();

            _basePickingSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("TouchPicking/PickingSprite", Application.GuiSystem.Screen);
            _basePickingSprite.Visible = false;
            // One step above the in-game layer's depth; the other three sprites take their depths
            // relative to this one.
            _basePickingSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) + 1;

            _pickingCircleBackground = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("TouchPicking/PickingCircleBackground", Application.GuiSystem.Screen);
            _pickingCircleBackground.Visible = false;
            _pickingCircleBackground.ZDepth = _basePickingSprite.ZDepth;

            _mainPickingSpriteBackground = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("TouchPicking/MainPickingSpriteBackground", Application.GuiSystem.Screen);
            _mainPickingSpriteBackground.Visible = false;
            _mainPickingSpriteBackground.ZDepth = _basePickingSprite.ZDepth + 1;

            _secondaryPickingSpriteBackground = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("TouchPicking/SecondaryPickingSpriteBackground", Application.GuiSystem.Screen);
            _secondaryPickingSpriteBackground.Visible = false;
            _secondaryPickingSpriteBackground.ZDepth = _basePickingSprite.ZDepth + 1;

            _interactionIcons = new Dictionary<InteractionMode, Texture>();

            _interactionIcons.Add(InteractionMode.EXAMINE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Examine"));
            _interactionIcons.Add(InteractionMode.TAKE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Take"));
            _interactionIcons.Add(InteractionMode.USE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Use"));
            _interactionIcons.Add(InteractionMode.TALK, Application.ResourceManager.GetGuiTexture("ControllerPicking/Talk"));
            _interactionIcons.Add(InteractionMode.LEAVE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Leave"));
            _interactionIcons.Add(InteractionMode.USED_BY, Application.ResourceManager.GetGuiTexture("ControllerPicking/Use"));

            base.Init();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // Drops every marker and moves the hand-item subscription from the old context to the
            // new one; either context may be null.
            _items.Clear();

            if (oldContext != null)
                oldContext.HandItemChanged -= OnHandItemChanged;

            if (newContext != null)
                newContext.HandItemChanged += OnHandItemChanged;
        }

        public override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // Finished entries are collected first and removed after the loop, because a
            // Dictionary cannot be modified while its Values are being enumerated.
            Queue<ItemAsset> itemsToRemove = new Queue<ItemAsset>();

            foreach (TouchFocusItem focusItem in _items.Values)
            {
                if (!focusItem.Update())
                    itemsToRemove.Enqueue(focusItem.Item);
            }

            while (itemsToRemove.Count > 0)
            {
                ItemAsset item = itemsToRemove.Dequeue();
                TouchFocusItem itemToRemove = _items[item];
                itemToRemove.Destroy();
                _items.Remove(item);
            }
        }

        public void AddItem(ItemAsset item)
        {
            if (!_items.ContainsKey(item))
                _items.Add(item, new TouchFocusItem(this, item));

            // Creates the marker only once per item; calling again for a known item just shows it
            // again at the item's current hotspot.
            _items[item].Show(GetHotspotPosition(item));
        }

        public void AddItem(ItemAsset item, Vector2 focusPosition)
        {
            if (!_items.ContainsKey(item))
                _items.Add(item, new TouchFocusItem(this, item));

            _items[item].Show(focusPosition);
        }

        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs e)
        {
            foreach (TouchFocusItem focusItem in _items.Values)
                focusItem.UpdateInteractionMode();
        }

        public override void OnSceneChange(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
        {
            base.OnSceneChange(request);

            foreach (TouchFocusItem item in _items.Values)
                item.Destroy();

            _items.Clear();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            foreach (var item in _items)
            {
                // The focused marker stays where FocusItem put it, and a marker that is unfocusing
                // is left alone; every other marker follows its hotspot each frame.
                if (item.Key == _focusItem || item.Value.Unfocusing)
                    continue;

                item.Value.SetGuiPosition(GetHotspotPosition(item.Key));
            }
        }

        /// <summary>
        /// Tries the inventory slot first, then a scene character, then a scene item, projecting
        /// world hotspots to screen space. If nothing matches, the result is (0, 0).
        /// </summary>
        public Vector2 GetHotspotPosition(ItemAsset item)
        {
            Vector2 position = new Vector2();

            if (Context.Inventory.Contains(item))
            {
                position = Application.InGameViewManager.InventoryView.GetItemSlotPosition(item);
            }

            else if (item is Character)
            {
                var c = Application.SceneManager.GetCharacter(item as Character);

                if (c != null)
                    position = Application.GuiSystem.WorldToScreenPosition(c.GetHotspotPosition());
            }

            else
            {
                var i = Application.SceneManager.GetItem(item);

                if (i != null)
                    position = Application.GuiSystem.WorldToScreenPosition(i.GetHotspotPosition());
            }

            return position;
        }

        public void FocusItem(ItemAsset item)
        {
            // Releases any previous focus first; passing null only clears it.
            ClearFocus();
            _focusItem = item;

            if (_focusItem != null)
            {
                if (!_items.ContainsKey(item))
                    AddItem(_focusItem);
                
                // Moves the marker from its hotspot to the pointer position, converted through
                // TargetToScreen.
                _items[item].SetGuiPosition(Application.GuiSystem.Screen.TargetToScreen(Input.mousePosition));
                _items[item].Focus();
            }
        }

        private void ClearFocus()
        {
            if (_focusItem == null)
                return;

            if(_items.ContainsKey(_focusItem))
                _items[_focusItem].Unfocus();

            // While the hotspot view is active, the marker stays after losing focus; otherwise it
            // is removed as well.
            if(!Application.InGameViewManager.HotspotView.IsActive)
                RemoveItem(_focusItem);

            _focusItem = null;
        }

        /// <summary>
        /// Asks the marker to remove itself, unfocusing it first when it holds focus. The
        /// dictionary entry only goes away in OnLateUpdate, OnSceneChange or OnGameContextChanged.
        /// </summary>
        public void RemoveItem(ItemAsset item)
        {
            if (_items.ContainsKey(item))
            {
                if (_focusItem == item)
                    _items[_focusItem].Unfocus();
                
                _items[item].Remove();
            }
        }

        internal Texture GetInteractionIcon(InteractionMode interactionMode)
        {
            // While an item is held in hand, every marker shows the USED_BY icon whatever mode is
            // passed. A mode outside the six registered in Init throws KeyNotFoundException.
            if (Context.HandItem != null)
                return _interactionIcons[InteractionMode.USED_BY];

            return _interactionIcons[interactionMode];
        }

        /// <summary>
        /// The GUI system's frame time, available to the markers inside this assembly.
        /// </summary>
        internal float DeltaTime
        {
            get { return Application.GuiSystem.DeltaTime; }
        }
    }
}
