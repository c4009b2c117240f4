/*
 * Draws picking markers over the scene objects the controller can currently reach, and lets
 * controller navigation pick among them by screen position. Each object in _items owns a
 * ControllerFocusItem. AddItem and FocusItem create and show it, RemoveItem only starts its
 * removal, and OnLateUpdate destroys it once its own Update reports it finished. OnUpdate keeps
 * the markers at the objects' hotspots projected to the screen, and context and scene changes
 * destroy all of them at once.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Shows the picking sprites of the scene objects the controller can reach and of the focused one.
    /// </summary>
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class ControllerPickingView : AbstractApplicationComponent
    {
        private Container _pickingContainer;
        public Container PickingContainer
        {
            get { return _pickingContainer; }
        }

        private GuiSprite _basePickingSprite;
        public GuiSprite BasePickingSprite
        {
            get { return _basePickingSprite; }
        }

        private GuiSprite _baseMainActionSprite;
        public GuiSprite BaseMainActionSprite
        {
            get { return _baseMainActionSprite; }
        }

        private GuiSprite _baseSecondaryActionSprite;
        public GuiSprite BaseSecondaryActionSprite
        {
            get { return _baseSecondaryActionSprite; }
        }

        private Dictionary<InteractionMode, Texture> _interactionIcons;
        /// <summary>
        /// Shown scene objects mapped to their markers; null until Init has run.
        /// </summary>
        private Dictionary<LogicSceneObjectBase, ControllerFocusItem> _items;

        public ControllerPickingView(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            _items = new Dictionary<LogicSceneObjectBase, ControllerFocusItem>();

            _pickingContainer = Application.GuiElementFactory.CreatePropertyBound<Container>("ControllerPicking/Container", Application.GuiSystem.Screen);

            _basePickingSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/PickingSprite", _pickingContainer);
            _basePickingSprite.Visible = false;
            // The base sprites start hidden. The picking sprite sits one depth step above the
            // in-game layer, and the action sprites sit one step below the picking sprite.
            _basePickingSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) + 1;

            _baseMainActionSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/MainActionSprite", _pickingContainer);
            _baseMainActionSprite.Visible = false;
            _baseMainActionSprite.ZDepth = _basePickingSprite.ZDepth - 1;

            _baseSecondaryActionSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/SecondaryActionSprite", _pickingContainer);
            _baseSecondaryActionSprite.Visible = false;
            _baseSecondaryActionSprite.ZDepth = _basePickingSprite.ZDepth - 1;

            _interactionIcons = new Dictionary<InteractionMode, Texture>();
            _interactionIcons.Add(InteractionMode.EXAMINE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Examine"));
            _interactionIcons.Add(InteractionMode.TAKE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Take"));
            _interactionIcons.Add(InteractionMode.USE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Use"));
            _interactionIcons.Add(InteractionMode.TALK, Application.ResourceManager.GetGuiTexture("ControllerPicking/Talk"));
            _interactionIcons.Add(InteractionMode.LEAVE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Leave"));

            base.Init();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            Clear();

            // The handler moves with the context, so the old context no longer drives icon updates
            // of this view.
            if (oldContext != null)
                oldContext.HandItemChanged -= OnHandItemChanged;

            if (newContext != null)
                newContext.HandItemChanged += OnHandItemChanged;
        }

        public override void OnSceneChange(SceneChange.SceneChangeRequest request)
        {
            base.OnSceneChange(request);
            Clear();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            foreach (var item in _items)
            {
                if (!item.Value.IsRemoving)
                    item.Value.SetGuiPosition(GetHotspotPosition(item.Key));
            }
        }

        public override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // Finished markers are collected first because the dictionary cannot be changed while
            // it is being enumerated.
            List<LogicSceneObjectBase> itemsToRemove = new List<LogicSceneObjectBase>();

            foreach (ControllerFocusItem focusItem in _items.Values)
            {
                if (!focusItem.Update())
                    itemsToRemove.Add(focusItem.Item);
            }

            foreach (LogicSceneObjectBase item in itemsToRemove)
            {
                _items[item].Destroy();
                _items.Remove(item);
            }
        }

        public void AddItem(LogicSceneObjectBase item)
        {
            if (!_items.ContainsKey(item))
                _items.Add(item, new ControllerFocusItem(this, item));

            // Showing an object that is already in the map reuses its marker, so repeated calls do
            // not duplicate it.
            _items[item].Show(GetHotspotPosition(item));
        }

        public void RemoveItem(LogicSceneObjectBase item)
        {
            // The entry stays in the map until the marker's Update reports the removal done in
            // OnLateUpdate.
            if (_items.ContainsKey(item))
                _items[item].Remove();
        }

        public void FocusItem(LogicSceneObjectBase item)
        {
            if (!_items.ContainsKey(item))
                AddItem(item);

            _items[item].Focus();
        }

        public void UnfocusItem(LogicSceneObjectBase item)
        {
            if (_items.ContainsKey(item))
                _items[item].Unfocus();
        }

        /// <summary>
        /// The shown item lying closest to the given stick direction, seen from the focused item.
        /// </summary>
        public LogicSceneObjectBase GetItem(LogicSceneObjectBase focusItem, Vector2 direction)
        {
            // An object without a marker gives null; an object whose marker is being removed still
            // serves as the origin.
            if (!_items.ContainsKey(focusItem))
                return null;

            // the stick points up, the gui screen counts downwards
            Vector2 screenDirection = new Vector2(direction.x, -direction.y);
            Vector2 origin = _items[focusItem].Position;

            LogicSceneObjectBase result = null;
            // Starting at 90 degrees admits only markers at most 90 degrees off the stick
            // direction. Among them the smallest angle wins, and an equal angle goes to the nearer
            // marker. Example: stick right gives (1, 0); a marker at offset (100, 10) lies about
            // 5.7 degrees off and beats one at (30, -30), which lies 45 degrees off, even though
            // it is farther away. With no such marker the result is null.
            float bestAngle = 90f;
            float bestDistance = float.MaxValue;

            foreach (var item in _items)
            {
                if (item.Key == focusItem || item.Value.IsRemoving)
                    continue;

                Vector2 offset = item.Value.Position - origin;
                float angle = Vector2.Angle(screenDirection, offset);
                float distance = offset.magnitude;

                if (angle < bestAngle || (angle == bestAngle && distance < bestDistance))
                {
                    bestAngle = angle;
                    bestDistance = distance;
                    result = item.Key;
                }
            }

            return result;
        }

        /// <summary>
        /// The next (or previous) shown item from left to right, wrapping around.
        /// </summary>
        public LogicSceneObjectBase GetAdjacentItem(LogicSceneObjectBase focusItem, bool next)
        {
            List<LogicSceneObjectBase> shown = new List<LogicSceneObjectBase>();
            foreach (var item in _items)
            {
                if (!item.Value.IsRemoving)
                    shown.Add(item.Key);
            }

            int index = shown.IndexOf(focusItem);
            // Null when the focused object has no marker still shown, or when it is the only one.
            if (index < 0 || shown.Count < 2)
                return null;

            shown.Sort((a, b) => _items[a].Position.x.CompareTo(_items[b].Position.x));
            // Sorting by screen x reorders the list, so the index is looked up again.
            index = shown.IndexOf(focusItem);

            // Adding Count - 1 steps back one place without going negative. Example: with three
            // markers and the focus leftmost at index 0, previous gives (0 + 2) % 3 = 2, the
            // rightmost.
            return shown[(index + (next ? 1 : shown.Count - 1)) % shown.Count];
        }

        private Vector2 GetHotspotPosition(LogicSceneObjectBase item)
        {
            return Application.GuiSystem.WorldToScreenPosition(item.GetHotspotPosition());
        }

        private void Clear()
        {
            // _items is null before Init has run, and then there is nothing to destroy.
            if (_items == null)
                return;

            // Markers are destroyed at once, without the gradual removal that RemoveItem starts.
            foreach (ControllerFocusItem item in _items.Values)
                item.Destroy();

            _items.Clear();
        }

        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs e)
        {
            // The shown icon depends on the hand item (see GetInteractionIcon), so every marker
            // refreshes its mode.
            foreach (ControllerFocusItem focusItem in _items.Values)
                focusItem.UpdateInteractionMode();
        }

        internal Texture GetInteractionIcon(InteractionMode interactionMode)
        {
            // While an item is in hand, every mode shows the USE icon; otherwise a mode without an
            // icon gives null.
            if (Context != null && Context.HandItem != null)
                return _interactionIcons[InteractionMode.USE];

            Texture icon;
            _interactionIcons.TryGetValue(interactionMode, out icon);
            return icon;
        }

        internal float DeltaTime
        {
            get { return Application.GuiSystem.DeltaTime; }
        }
    }
}
