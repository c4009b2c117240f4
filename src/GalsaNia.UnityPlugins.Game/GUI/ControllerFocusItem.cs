/*
 * Drives the on-screen marker for one scene object picked with a controller. The marker is a
 * scalable picking sprite and, once focused, action sprites plus an optional secondary examine
 * icon. Four easers fade and scale these sprites, and Update must be called every frame so they
 * advance by the view's delta time. Show creates the main sprite and subscribes to
 * picking-container and hotspot-view events, Focus and Unfocus bring the extra sprites in and out,
 * and Remove fades everything out and clears the active flag when that fade ends. Destroy must be
 * called to unsubscribe and detach the sprites, and while hotspots are active an unfocused item
 * pulses its size through a "wobble" effect group.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using System;
using UnityEngine;
using GalsaNia.Game.Core.Util.EventArguments;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    /// <summary>
    /// Class for managing the selection of game objects using controllers
    /// </summary>
    public class ControllerFocusItem
    {
        /// <summary>
        /// Extra scale at full focus: Scale runs from 1 to 1.5 as the focus or unfocus easer value
        /// goes from 0 to 1.
        /// </summary>
        const float ADD_SCALE = 0.5f;
        ControllerPickingView _view;
        #region members

		public LogicSceneObjectBase Item {
			get {return _item;}
		}
        LogicSceneObjectBase _item;
        
        ContinuesEaser _showEaser;
        ContinuesEaser _hideEaser;
        ContinuesEaser _focusEaser;
        ContinuesEaser _unfocusEaser;

        GuiSpriteScalable _mainPickingSprite;
        GuiSprite _secondayPickingSprite;
        GuiSprite _mainActionSprite;
		GuiSprite _secondaryActionSprite;

		public Vector2 Position
		{
			get { return _position; }
		}

		Vector2 _position;
		
		Rect _screenRect;
		
		/// <summary>
		/// True only while the hide fade started by Remove is still running.
		/// </summary>
		public bool IsRemoving { get { return _hideEaser.IsEasing(); } }
        public bool IsShowing { get { return _showEaser.IsEasing(); } }

        public bool IsFocused { get { return _focused; } }


		/// <summary>
		/// Set by Show and cleared only when the hide ease finishes; Focus, Unfocus and Remove
		/// return early while it is false.
		/// </summary>
		bool _active = false;
		bool _focused;
		/// <summary>
		/// Starts true so the first ScreenRect read computes the bounds; SetGuiPosition sets it
		/// again after moving the sprites.
		/// </summary>
		bool _dirty = true;

        EaseEaseEffect _widthWobble;
        EaseEaseEffect _heightWobble;
        #endregion members

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerFocusItem"/> class.
        /// </summary>
        /// <param name="view">The controller picking view for this focuseable item.</param>
        /// <param name="item">The game object.</param>
        public ControllerFocusItem(ControllerPickingView view, LogicSceneObjectBase item)
        {
            _view = view;
            _item = item;

            _showEaser = new ContinuesEaser(EaseShow);
            _hideEaser = new ContinuesEaser(EaseHide);
            _focusEaser = new ContinuesEaser(EaseFocus);
            _unfocusEaser = new ContinuesEaser(EaseUnfocus);
            _unfocusEaser.OnEaseCanceled += EaseUnfocusCancel;
            _unfocusEaser.OnEaseDone += OnUnfocusEaseDone;
        }
        
		/// <summary>
		/// Updates this instance, needs to be called every update.
		/// </summary>
		/// <returns>True if the easer is doing any work, false otherwise (finished easing).</returns>
		public bool Update()
        {
            // Starting from _active means an active item always reports work, so false comes only
            // from an inactive item whose four easers are all idle.
            bool isDirty = _active;

            // The non-short-circuit |= advances every easer on every call, even after an earlier
            // one has already reported work.
            isDirty |= _showEaser.Update(_view.DeltaTime);
            isDirty |= _focusEaser.Update(_view.DeltaTime);
            isDirty |= _unfocusEaser.Update(_view.DeltaTime);
            isDirty |= _hideEaser.Update(_view.DeltaTime);

            return isDirty;
        }

        /// <summary>
        /// Destroys the component, call before destructing the item.
        /// </summary>
        public void Destroy()
        {
            // These handlers were added in Show when the main sprite was created; removing them
            // stops the container and hotspot view from calling into a destroyed item.
            _view.PickingContainer.OnEffectDone -= OnEffectDone;
            _view.Application.InGameViewManager.HotspotView.OnShow -= OnHotspotViewShow;
            
            // Clearing Parent detaches each sprite from the picking container; sprites never
            // created are skipped.
            if (_mainPickingSprite != null)
                _mainPickingSprite.Parent = null;

            if (_secondayPickingSprite != null)
                _secondayPickingSprite.Parent = null;

            if (_mainActionSprite != null)
                _mainActionSprite.Parent = null;

            if (_secondaryActionSprite != null)
                _secondaryActionSprite.Parent = null;
        }

        #region methods

        /// <summary>
        /// Shows the picking sprite.
        /// </summary>
        /// <param name="pos">The position to move the picking sprite to.</param>
        public void Show(Vector2 pos)
        {
            // create basic pickable sprite
            if (_mainPickingSprite == null)
            {
                // The main sprite is built as a GuiSpriteScalable, copying layout fields from the
                // view's template one by one, while the other sprites are clones of their
                // templates.
                _mainPickingSprite = new GuiSpriteScalable(_view.BasePickingSprite.Name, _view.BasePickingSprite.Width, _view.BasePickingSprite.Height);
                _mainPickingSprite.X = _view.BasePickingSprite.X;
                _mainPickingSprite.Y = _view.BasePickingSprite.Y;
                _mainPickingSprite.VAnchor = _view.BasePickingSprite.VAnchor;
                _mainPickingSprite.VOrigin = _view.BasePickingSprite.VOrigin;
                _mainPickingSprite.HAnchor = _view.BasePickingSprite.HAnchor;
                _mainPickingSprite.HOrigin = _view.BasePickingSprite.HOrigin;
                _mainPickingSprite.Visible = _view.BasePickingSprite.Visible;
                _mainPickingSprite.Pickable = _view.BasePickingSprite.Pickable;
                _mainPickingSprite.ZDepth = _view.BasePickingSprite.ZDepth;
                _mainPickingSprite.TextureAtlas = _view.BasePickingSprite.TextureAtlas;
                _mainPickingSprite.Parent = _view.PickingContainer;
                _mainPickingSprite.Scale = 1f;
                
                // Subscriptions happen only inside this first-creation branch, so repeated Show
                // calls never subscribe twice.
                _view.PickingContainer.OnEffectDone += OnEffectDone;
                _view.Application.InGameViewManager.HotspotView.OnShow += OnHotspotViewShow;
            }

            AddWobble();

            // The icon is re-read from the item's current interaction mode on each Show, and alpha
            // is set to 0 so the show easer fades it in from transparent.
            _mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.Asset.InteractionMode);
            _mainPickingSprite.Visible = true;
            _mainPickingSprite.Color = _mainPickingSprite.Color.ChangeAlpha(0);
            	
			_active = true;
			
			// Stopping a running fade-out or unfocus keeps it from overwriting the alpha and scale
			// the show easer sets; cancelling unfocus also fires EaseUnfocusCancel, which hides
			// the action sprite.
			if(_hideEaser.IsEasing())
            	_hideEaser.Cancel();
            if (_unfocusEaser.IsEasing())
                _unfocusEaser.Cancel();

            // Fades the main sprite's alpha from 0 to 1 over 0.25 units of the view's DeltaTime.
            _showEaser.Ease(0,1,0.25f);
        }

        /// <summary>
        /// Sets the gui position. This is a temporary positioning of the main picking sprite, meant to be used
        /// when moving the picking sprite over the screen.
        /// Accurate rect positioning during this validity is not warrantied.
        /// </summary>
        /// <param name="pos">The position to move the picking sprite to.</param>
		public void SetGuiPosition(Vector2 pos)
        {
            // Marks the cached ScreenRect stale so the next read recomputes it from the moved
            // sprites.
            _dirty = true;
			_position = pos;
			
            // The main sprite rounds while the others truncate; for pos (100.6, 50.2) the main
            // sprite lands at (101, 50), the main action sprite at (55, 5), the secondary picking
            // sprite at (190, 63) and the secondary action sprite at (162, 42).
            _mainPickingSprite.X = Mathf.RoundToInt(pos.x);
            _mainPickingSprite.Y = Mathf.RoundToInt(pos.y); 

            if (_mainActionSprite != null)
            {
                _mainActionSprite.X = (int)_position.x - 45;
                _mainActionSprite.Y = (int)_position.y - 45;
            }

            if (_secondayPickingSprite != null)
            {
                _secondayPickingSprite.X = (int)_position.x + 90;
                _secondayPickingSprite.Y = (int)_position.y + 13;
            }

            if (_secondaryActionSprite != null)
            {
                _secondaryActionSprite.X = (int)_position.x + 62;
                _secondaryActionSprite.Y = (int)_position.y - 8;
            }
		}

		/// <summary>
		/// Area of the screen that is occupied by the focus item.
		/// </summary>
		/// <value>The screen rect.</value>
		public Rect ScreenRect
        {
			get 
            { 
                // Bounds are cached until marked dirty and then rebuilt as the union of every
                // existing sprite's rect; the main sprite must already exist, so Show has to run
                // before this is read.
                if(_dirty)
                {
                    float xMin = _mainPickingSprite.ScreenRect.xMin;
                    float xMax = _mainPickingSprite.ScreenRect.xMax;
                    float yMin = _mainPickingSprite.ScreenRect.yMin;
                    float yMax = _mainPickingSprite.ScreenRect.yMax;
                    
                    if (_mainActionSprite != null)
                    {
                        xMin = Mathf.Min(xMin, _mainActionSprite.ScreenRect.xMin);
                        xMax = Mathf.Max(xMax, _mainActionSprite.ScreenRect.xMax);
                        yMin = Mathf.Min(yMin, _mainActionSprite.ScreenRect.yMin);
                        yMax = Mathf.Max(yMax, _mainActionSprite.ScreenRect.yMax);
                    }
                    
                    if (_secondayPickingSprite != null)
                    {
                        xMin = Mathf.Min(xMin, _secondayPickingSprite.ScreenRect.xMin);
                        xMax = Mathf.Max(xMax,_secondayPickingSprite.ScreenRect.xMax);
                        yMin = Mathf.Min(yMin, _secondayPickingSprite.ScreenRect.yMin);
                        yMax = Mathf.Max(yMax, _secondayPickingSprite.ScreenRect.yMax);
                    }
                    
                    if (_secondaryActionSprite != null)
                    {
                        xMin = Mathf.Min(xMin, _secondaryActionSprite.ScreenRect.xMin);
                        xMax = Mathf.Max(xMax, _secondaryActionSprite.ScreenRect.xMax);
                        yMin = Mathf.Min(yMin, _secondaryActionSprite.ScreenRect.yMin);
                        yMax = Mathf.Max(yMax, _secondaryActionSprite.ScreenRect.yMax);
                    }

                    // Example: main sprite spanning (0,0)-(64,64) and main action sprite spanning
                    // (-45,-45)-(19,19) give x=-45, y=-45, width 109, height 109.
                    _screenRect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
                    _dirty = false;
                }
                
                return _screenRect;
            }
        }
		
		/// <summary>
		/// Removes the sprites.
		/// </summary>
		public void Remove()
        {
			// This allows the object to be re-used
            if (!_active)
                return;

            // The main action sprite is hidden at once, not faded with the hide easer.
            if (_mainActionSprite != null)
                _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(0);

            _focused = false;

            // Stopping unfocus and show leaves the hide easer as the only thing driving the main
            // sprite's alpha.
            if (_unfocusEaser.IsEasing())
                _unfocusEaser.Cancel();

            if (_showEaser.IsEasing())
                _showEaser.Cancel();

            // Fades the main sprite's alpha from 1 to 0 over 0.25.
            _hideEaser.Ease(1, 0, 0.25f);
            // Clearing _active when the fade ends makes later Focus, Unfocus and Remove calls
            // return early and lets Update report the item as idle.
            _hideEaser.OnEaseDone += (easer) => _active = false;
            
            // _focused was already cleared above, so resetSize inside RemoveWobble restores the
            // template width and height.
            RemoveWobble();
        }

        /// <summary>
        /// Makes the item a focused item, changing the view.
        /// </summary>
        public void Focus()
        {
            // Ignored before Show and after a Remove whose fade has finished.
            if (!_active)
                return;
            
            _focused = true;

            // The action sprite is cloned from the view's template once and reused on every later
            // focus.
            if (_mainActionSprite == null)
                _mainActionSprite = _view.BaseMainActionSprite.Clone() as GuiSprite;
            
            _mainActionSprite.X = (int)_position.x - 45;
            _mainActionSprite.Y = (int)_position.y - 45;
            _mainActionSprite.Visible = true;
            _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(0);

            // The examine icon and its action sprite are shown only when the primary interaction
            // is not already examine and an examine sequence exists.
            if (HasSecondaryExamine())
            {
                if (_secondayPickingSprite == null)
                    _secondayPickingSprite = _view.BasePickingSprite.Clone() as GuiSprite;

                _secondayPickingSprite.X = (int)_position.x + 80;
                _secondayPickingSprite.Y = (int)_position.y + 10;
                _secondayPickingSprite.TextureAtlas = _view.GetInteractionIcon(InteractionMode.EXAMINE);
                _secondayPickingSprite.Visible = true;
                _secondayPickingSprite.Color = _secondayPickingSprite.Color.ChangeAlpha(0);

                if (_secondaryActionSprite == null)
                    _secondaryActionSprite = _view.BaseSecondaryActionSprite.Clone() as GuiSprite;

                _secondaryActionSprite.X = (int)_position.x + 60;
                _secondaryActionSprite.Y = (int)_position.y - 5;
                _secondaryActionSprite.Visible = true;
                _secondaryActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(0);
            }

            if (_unfocusEaser.IsEasing())
                _unfocusEaser.Cancel();

            // Because _focused is already true here, the resetSize call inside RemoveWobble leaves
            // width and height as they are.
            RemoveWobble();

            // Focus lowers ZDepth by 5 and Unfocus adds it back, so the two must stay paired to
            // keep the depth balanced.
            _mainPickingSprite.ZDepth -= 5;

            if (_secondayPickingSprite != null)
                _secondayPickingSprite.ZDepth -= 5;

            // Raises scale from 1 to 1.5 and fades the action and examine sprites in over 0.25.
            _focusEaser.Ease(0,1,0.25f);
        }

        /// <summary>
        /// Cancels the focus on the item, effectively changing it to picking mode.
        /// </summary>
        public void Unfocus()
        {
            if (!_active)
                return;

            _focused = false;

            if (_focusEaser.IsEasing())
                _focusEaser.Cancel();

            // Unfocus dereferences the action sprite without a null check, so Focus must have run
            // before it.
            _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(0.1f);            

            _mainPickingSprite.ZDepth += 5;

            if (_secondayPickingSprite != null)
                _secondayPickingSprite.ZDepth += 5;

            // Scale goes back from 1.5 to 1 and the extras fade out; when this ease finishes,
            // OnUnfocusEaseDone restarts the wobble.
            _unfocusEaser.Ease(1, 0, 0.25f);
        }       
        #endregion methods

        #region privates

        /// <summary>
        /// Adds the wobble effect if the item is not focused and hotspots are active
        /// </summary>
        private void AddWobble()
        {
            // No wobble while focused or while the hotspot view is inactive.
            if (_focused)
                return;

            if (!_view.Application.InGameViewManager.HotspotView.IsActive)
                return;

            // Both effects are built once, from the sprite's size at that moment and twice that
            // size, so later changes to the template size are not picked up.
            if (_widthWobble == null)
                _widthWobble = new EaseEaseEffect("Width", _mainPickingSprite.Width, 2 * _mainPickingSprite.Width, 0.3f, _mainPickingSprite.Width, _mainPickingSprite.Width, 0.5f, false);

            if (_heightWobble == null)
                _heightWobble = new EaseEaseEffect("Height", _mainPickingSprite.Height, 2 * _mainPickingSprite.Height, 0.3f, _mainPickingSprite.Height, _mainPickingSprite.Height, 0.5f, false);

            _widthWobble.Target = _mainPickingSprite;
            _heightWobble.Target = _mainPickingSprite;

            // Removing before adding means repeated AddWobble calls re-add each effect once
            // instead of stacking copies in the group.
            _view.PickingContainer.RemoveEffectFromGroup(_widthWobble, "wobble");
            _view.PickingContainer.RemoveEffectFromGroup(_heightWobble, "wobble");

            _view.PickingContainer.AddEffect("wobble", _widthWobble);
            _view.PickingContainer.AddEffect("wobble", _heightWobble);

            _view.PickingContainer.StartEffect("wobble");
        }

        /// <summary>
        /// Removes the wobble effect.
        /// </summary>
        private void RemoveWobble()
        {
            if (_widthWobble != null)
                _view.PickingContainer.RemoveEffectFromGroup(_widthWobble, "wobble");

            if (_heightWobble != null)
                _view.PickingContainer.RemoveEffectFromGroup(_heightWobble, "wobble");

            resetSize();
        }

        /// <summary>
        /// Resets the picking sprite size.
        /// </summary>
        private void resetSize()
        {
            // Only an unfocused item is reset to the template size; a focused item keeps its
            // current width and height.
            if (!_focused && _mainPickingSprite != null)
            {
                _mainPickingSprite.Width = _view.BasePickingSprite.Width;
                _mainPickingSprite.Height = _view.BasePickingSprite.Height;
            }
        }

        /// <summary>
        /// Determines whether this instance has secondary examine sequence.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has secondary examine sequence; otherwise, <c>false</c>.
        /// </returns>
        private bool HasSecondaryExamine()
        {
            // Example: a USE-mode item whose current state maps "examine" to a real sequence id
            // returns true, but an EXAMINE-mode item, or one whose id is "none", returns false.
            return _item.Asset.InteractionMode != InteractionMode.EXAMINE &&  _item.Asset.CurrentState.GetInteractionSequenceId("examine") != "none";
        }

        #region ease methods

        private void EaseShow(ContinuesEaser easer)
        {
            // The alpha follows the easer value directly, 0 to 1 on show.
            _mainPickingSprite.Color = _mainPickingSprite.Color.ChangeAlpha(easer.Current);
        }

        private void EaseHide(ContinuesEaser easer)
        {
            // Same mapping as EaseShow, driven by the 1 to 0 hide ease.
            _mainPickingSprite.Color = _mainPickingSprite.Color.ChangeAlpha(easer.Current);
        }

        private void EaseFocus(ContinuesEaser easer)
        {
            // Example: an easer value of 0.5 gives Scale 1.25; the examine sprites only follow
            // while they are visible.
            _mainPickingSprite.Scale = 1f + ADD_SCALE * easer.Current;
            _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(easer.Current);

            if(_secondayPickingSprite != null && _secondayPickingSprite.Visible)
              _secondayPickingSprite.Color = _secondayPickingSprite.Color.ChangeAlpha(easer.Current);

            if (_secondaryActionSprite != null && _secondaryActionSprite.Visible)
                _secondaryActionSprite.Color = _secondaryActionSprite.Color.ChangeAlpha(easer.Current);
        }

        private void EaseUnfocus(ContinuesEaser easer)
        {
            // Same mapping as EaseFocus, driven by the 1 to 0 unfocus ease.
            _mainPickingSprite.Scale = 1f + ADD_SCALE * easer.Current;
            _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(easer.Current);

            if (_secondayPickingSprite != null && _secondayPickingSprite.Visible)
                _secondayPickingSprite.Color = _secondayPickingSprite.Color.ChangeAlpha(easer.Current);

            if (_secondaryActionSprite != null && _secondaryActionSprite.Visible)
                _secondaryActionSprite.Color = _secondaryActionSprite.Color.ChangeAlpha(easer.Current);
        }

        /// <summary>
        /// A cancelled unfocus leaves the action sprite fully transparent instead of half faded.
        /// </summary>
        private void EaseUnfocusCancel(ContinuesEaser easer)
        {
            if(_mainActionSprite != null)
                _mainActionSprite.Color = _mainActionSprite.Color.ChangeAlpha(0);
        }
        #endregion ease methods
        #endregion privates

        #region internals
        /// <summary>
        /// Refreshes the icon after the item's interaction mode changes; the main sprite must
        /// already exist, so Show must have run.
        /// </summary>
        internal void UpdateInteractionMode()
        {
			_mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.Asset.InteractionMode);
        }

        private void OnEffectDone(object sender, ItemEventArgs<string> args)
        {
            // When a wobble run ends after hotspots have gone inactive, the wobble is removed and
            // the size reset; while hotspots stay active the effects remain in the group.
            if(args.Value == "wobble" && !_view.Application.InGameViewManager.HotspotView.IsActive)
                RemoveWobble();
        }

        /// <summary>
        /// Wobble resumes once the item has fully unfocused, subject to the checks in AddWobble.
        /// </summary>
        private void OnUnfocusEaseDone(ContinuesEaser easer)
        {
            AddWobble();
        }

        /// <summary>
        /// Subscribed only after the main sprite exists, so AddWobble here always has a sprite to
        /// size.
        /// </summary>
        private void OnHotspotViewShow(object sender, EventArgs args)
        {
            AddWobble();
        }
        #endregion internals
    }
}
