/*
 * Draws the touch icons for one item: a main icon that is tapped to use the item or long-touched
 * to ask the view to focus it. Once the item is focused it also shows backgrounds and, when the
 * item has one, an examine icon. Show and Remove fade the main icon in and out. Focus and Unfocus
 * fade the backgrounds and slide the main icon between the item's hotspot and the position given
 * to SetGuiPosition. Four easers drive these animations and advance only when the owner calls
 * Update each frame, which returns true while the item is active or any easer reports work.
 * Sprites are created lazily, so Show must run before Focus, SetGuiPosition, ScreenRect or
 * UpdateInteractionMode touch the main icon.
 */
using System;
using GalsaNia.Game.Core.Assets;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  public class TouchFocusItem
  {
    private TouchPickingView _view;
    
    /// <summary>
    /// The item whose interaction mode picks the main icon and which the tap handlers pass to the
    /// view's control.
    /// </summary>
    private ItemAsset _item;
    public ItemAsset Item 
    {
      get { return _item; }
    }

    private const float ADD_SCALE = 0.5f;

    private ContinuesEaser _showEaser;
    private ContinuesEaser _hideEaser;
    private ContinuesEaser _focusEaser;
    private ContinuesEaser _unfocusEaser;

    /// <summary>
    /// Progress of the latest focus or unfocus ease, from 0 (main icon on the hotspot) to 1 (main
    /// icon at its focused spot); UpdateSpritePosition interpolates with it.
    /// </summary>
    private float _lastFocusEaserValue = 0;

    private GuiSpriteScalable _mainPickingSprite;
    private GuiSpriteScalable _secondaryPickingSprite;

    private GuiSpriteScalable _pickingCircleBackground;
    private GuiSpriteScalable _mainPickingSpriteBackground;
    private GuiSpriteScalable _secondaryPickingSpriteBackground;

    public bool Unfocusing
    {
      get { return _unfocusEaser.IsEasing(); }
    }

    private Vector2 _position;
    public Vector2  Position
    {
      get { return _position; }
    }

    /// <summary>
    /// Set by Show and cleared only when the hide ease finishes, so Update keeps returning true
    /// through the fade-out; Remove, Focus and Unfocus do nothing while it is false.
    /// </summary>
    private bool    _active = false;

    /// <summary>
    /// Set by SetGuiPosition and cleared once ScreenRect recomputes its cached rectangle.
    /// </summary>
    private bool    _dirty  = true;

    private Rect _screenRect;
    /// <summary>
    /// Bounding box of the main icon joined with every other sprite created so far, cached until
    /// the next SetGuiPosition. For example, a main icon spanning x 10..50 and a circle spanning x
    /// 0..80 give x 0..80. Needs the main icon, so Show must have run.
    /// </summary>
    public Rect  ScreenRect
    {
      get
      {
        if (_dirty)
        {
          float minX = _mainPickingSprite.ScreenRect.xMin;
          float maxX = _mainPickingSprite.ScreenRect.xMax;
          float minY = _mainPickingSprite.ScreenRect.yMin;
          float maxY = _mainPickingSprite.ScreenRect.yMax;

          if (_pickingCircleBackground != null)
          {
            minX = Mathf.Min(minX, _pickingCircleBackground.ScreenRect.xMin);
            maxX = Mathf.Max(maxX, _pickingCircleBackground.ScreenRect.xMax);
            minY = Mathf.Min(minY, _pickingCircleBackground.ScreenRect.yMin);
            maxY = Mathf.Max(maxY, _pickingCircleBackground.ScreenRect.yMax);
          }

          if (_mainPickingSpriteBackground != null)
          {
            minX = Mathf.Min(minX, _mainPickingSpriteBackground.ScreenRect.xMin);
            maxX = Mathf.Max(maxX, _mainPickingSpriteBackground.ScreenRect.xMax);
            minY = Mathf.Min(minY, _mainPickingSpriteBackground.ScreenRect.yMin);
            maxY = Mathf.Max(maxY, _mainPickingSpriteBackground.ScreenRect.yMax);
          }

          if (_secondaryPickingSprite != null)
          {
            minX = Mathf.Min(minX, _secondaryPickingSprite.ScreenRect.xMin);
            maxX = Mathf.Max(maxX, _secondaryPickingSprite.ScreenRect.xMax);
            minY = Mathf.Min(minY, _secondaryPickingSprite.ScreenRect.yMin);
            maxY = Mathf.Max(maxY, _secondaryPickingSprite.ScreenRect.yMax);
          }

          if (_secondaryPickingSpriteBackground != null)
          {
            minX = Mathf.Min(minX, _secondaryPickingSpriteBackground.ScreenRect.xMin);
            maxX = Mathf.Max(maxX, _secondaryPickingSpriteBackground.ScreenRect.xMax);
            minY = Mathf.Min(minY, _secondaryPickingSpriteBackground.ScreenRect.yMin);
            maxY = Mathf.Max(maxY, _secondaryPickingSpriteBackground.ScreenRect.yMax);
          }

          // Rect takes an origin plus a size, so width and height are max minus min.
          _screenRect = new Rect(minX, minY, maxX - minX, maxY - minY);
          _dirty      = false;
        }
        return _screenRect;
      } 
    }

    //------------------------------------------------------------------------

    public TouchFocusItem(TouchPickingView view, ItemAsset item)
    {
      _view = view;
      _item = item;

      // Each easer is bound to the callback that writes its current value into the sprites.
      _showEaser    = new ContinuesEaser(EaseShow);
      _hideEaser    = new ContinuesEaser(EaseHide);
      _focusEaser   = new ContinuesEaser(EaseFocus);
      _unfocusEaser = new ContinuesEaser(EaseUnfocus);
    }

    //------------------------------------------------------------------------

    public bool Update()
    {
      // Compound |= on bools does not short-circuit, so all four easers advance every frame even
      // when the item is already active.
      var handled  = _active;
          handled |= _showEaser.Update(_view.DeltaTime);
          handled |= _focusEaser.Update(_view.DeltaTime);
          handled |= _unfocusEaser.Update(_view.DeltaTime);
          handled |= _hideEaser.Update(_view.DeltaTime);
      return handled;
    }

    //------------------------------------------------------------------------

    private bool CheckAbortSequence()
    {
      // Lets a tap interrupt a running action sequence: a non-blocking one is aborted on the main
      // channel and the tap then proceeds (false), while a blocking one is skipped and the tap is
      // consumed (true). With no active sequence the tap proceeds.
      var context = _view.Application.GameContext;
      if (context.SequencePlayer.IsActive)
      {
        if (!context.SequencePlayer.IsBlocking)
        {
          context.SequencePlayer.AbortSequence(GalsaNia.Game.Core.Game.ActionSequencePlayer.MAIN_CHANNEL);
        }
        else
        {
          context.SequencePlayer.Skip();

          return true;
        }
      }
      
      return false;
    }

    //------------------------------------------------------------------------

    private void OnMainPickingSpriteClickedHandler(object sender, EventArgs args)
    {
      // A tap that only skipped a blocking sequence does not also use the item.
      if (CheckAbortSequence()) return;

      _view.Control.UseUtem(_item);
    }

    //------------------------------------------------------------------------

    private void OnMainPickingSpriteLongTouchedHandler(object sender, EventArgs args)
    {
      if (CheckAbortSequence()) return;

      // A long touch requests focus through the view instead of using the item.
      _view.FocusItem(_item);
    }

    //------------------------------------------------------------------------

    private void OnSecondaryPickingSpriteClickedHandler(object sender, EventArgs args)
    {
      if (CheckAbortSequence()) return;

      // The secondary icon only exists for items with a separate examine action, so its tap
      // examines rather than uses.
      _view.Control.ExamineItem(_item);
    }      
      
    //------------------------------------------------------------------------

    public void Destroy()
    {
      // Sprites are created lazily, so any of them may still be null here; unsubscribing stops
      // further tap callbacks into this object.
      if (_mainPickingSprite != null)
      {
        _mainPickingSprite.Parent = null;
        _mainPickingSprite.OnClicked          -= OnMainPickingSpriteClickedHandler;
        _mainPickingSprite.OnLongTouchStarted -= OnMainPickingSpriteLongTouchedHandler;
      }

      if (_secondaryPickingSprite != null)
      {
        _secondaryPickingSprite.Parent = null;
        _secondaryPickingSprite.OnClicked -= OnSecondaryPickingSpriteClickedHandler;
      }

      if (_pickingCircleBackground != null) _pickingCircleBackground.Parent = null;
      
      if (_mainPickingSpriteBackground != null) _mainPickingSpriteBackground.Parent = null;
      
      if (_secondaryPickingSpriteBackground != null) _secondaryPickingSpriteBackground.Parent = null;
    }

    //------------------------------------------------------------------------

    public void Show(Vector2 pos)
    {
      // The main icon is built once and reused across Show and Remove cycles; handlers are
      // attached only at creation, so they are never added twice.
      if (_mainPickingSprite == null)
      {
        _mainPickingSprite = new GuiSpriteScalable(_view.BasePickingSprite, false);
        _mainPickingSprite.OnClicked          += OnMainPickingSpriteClickedHandler;
        _mainPickingSprite.OnLongTouchStarted += OnMainPickingSpriteLongTouchedHandler;
        _mainPickingSprite.BaseScale           = _view.Application.GuiScale;
      }

      // The icon is refreshed on every Show because the item's interaction mode can change between
      // shows; alpha starts at 0 for the fade-in.
      _mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.InteractionMode);
      _mainPickingSprite.Visible      = true;
      _mainPickingSprite.Color        = Util.ColorUtil.ChangeAlpha(_mainPickingSprite.Color, 0);

      _active = true;

      // Cancelling a running hide keeps both eases from writing the main icon's alpha in the same
      // frame.
      if(_hideEaser.IsEasing()) _hideEaser.Cancel();

      // Fades alpha from 0 to 1 over 0.25, in the units of the view's DeltaTime.
      _showEaser.Ease(0, 1, 0.25f);
    }    

    public void SetGuiPosition(Vector2 pos)
    {
      // Invalidates the cached ScreenRect before the sprites move.
      _dirty = true;
      _position = pos;
      UpdateSpritePosition();
    }
    
    private void UpdateSpritePosition()
    {
      // The hotspot is read on every call, so the unfocused icon follows the item's current
      // hotspot.
      var hotspot = _view.GetHotspotPosition(Item);

      // The main icon interpolates from the hotspot toward 66 scaled units left of _position. With
      // hotspot.x 100, _position.x 300, GuiScale 1 and focus value 0.5, the target is 234 and X
      // becomes 100 + 0.5 × 134 = 167; at 0 it sits on the hotspot, at 1 on the target.
      _mainPickingSprite.X = Mathf.RoundToInt(hotspot.x + _lastFocusEaserValue * (_position.x - 66 * AbstractGameApplication.Instance.GuiScale - hotspot.x));
      _mainPickingSprite.Y = Mathf.RoundToInt(hotspot.y + _lastFocusEaserValue * (_position.y - hotspot.y));
      if (_pickingCircleBackground != null)
      {
        // The other sprites do not interpolate: they sit at fixed offsets from _position, and only
        // their alpha is eased.
        _pickingCircleBackground.X = Mathf.RoundToInt(_position.x);
        _pickingCircleBackground.Y = Mathf.RoundToInt(_position.y);
      }

      if (_mainPickingSpriteBackground != null)
      {
        _mainPickingSpriteBackground.X = Mathf.RoundToInt(_position.x - 64 * AbstractGameApplication.Instance.GuiScale);
        _mainPickingSpriteBackground.Y = Mathf.RoundToInt(_position.y);
      }

      if (_secondaryPickingSprite != null)
      {
        _secondaryPickingSprite.X = Mathf.RoundToInt(_position.x);
        // The secondary icon is 66 scaled units less than _position in Y, and its background 64.
        _secondaryPickingSprite.Y = Mathf.RoundToInt(_position.y - 66 * AbstractGameApplication.Instance.GuiScale);
      }

      if (_secondaryPickingSpriteBackground != null)
      {
        _secondaryPickingSpriteBackground.X = Mathf.RoundToInt(_position.x);
        _secondaryPickingSpriteBackground.Y = Mathf.RoundToInt(_position.y - 64 * AbstractGameApplication.Instance.GuiScale);
      }

    }
    //------------------------------------------------------------------------

    public void Remove()
    {
      // Removing an item that is not shown, or is already hidden, does nothing.
      if (!_active) return;

      if (_showEaser.IsEasing()) _showEaser.Cancel();

      // Fades the main icon from 1 to 0; _active clears only when this fade completes.
      _hideEaser.Ease(1, 0, 0.25f);
      _hideEaser.OnEaseDone += (easer) => _active = false;
    }

    //------------------------------------------------------------------------

    public void Focus()
    {
      // Focus needs a shown item, since it uses the main icon that Show creates.
      if (!_active) return;

      if (_pickingCircleBackground == null)
      {
        _pickingCircleBackground = new GuiSpriteScalable(_view.PickingCircleBackground, false);
        _pickingCircleBackground.BaseScale = _view.Application.GuiScale;
        // The circle is placed at Ingame depth minus 3, beside the minus 4 and minus 5 set below
        // for backgrounds and icons, which keeps the three layers in a fixed order.
        _pickingCircleBackground.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame) - 3;
      }

      if (_mainPickingSpriteBackground == null)
      {
        _mainPickingSpriteBackground = new GuiSpriteScalable(_view.MainPickingSpriteBackground, false);
        _mainPickingSpriteBackground.BaseScale = _view.Application.GuiScale;
      }

      if (_secondaryPickingSpriteBackground == null)
      {
        _secondaryPickingSpriteBackground = new GuiSpriteScalable(_view.SecondaryPickingSpriteBackground, false);
        _secondaryPickingSpriteBackground.BaseScale = _view.Application.GuiScale;
      }

      _mainPickingSpriteBackground.Visible = true;
      _pickingCircleBackground.Visible     = true;

      // The examine icon is added only when the item has an examine action separate from its main
      // one.
      if (HasSecondaryExamine())
      {
        if (_secondaryPickingSprite == null)
        {
          _secondaryPickingSprite = new GuiSpriteScalable(_view.BasePickingSprite, false);
          _secondaryPickingSprite.OnClicked += OnSecondaryPickingSpriteClickedHandler;
          _secondaryPickingSprite.BaseScale  = _view.Application.GuiScale;
        }
        // This placement is temporary; the focus ease calls UpdateSpritePosition, which moves the
        // icon to its offset from _position.
        _secondaryPickingSprite.X          = (int) _position.x;
        _secondaryPickingSprite.Y          = (int) _position.y;
        _secondaryPickingSprite.TextureAtlas = _view.GetInteractionIcon(InteractionMode.EXAMINE);
        _secondaryPickingSprite.Visible      = true;
        // Starts transparent; EaseFocus fades it in because it is now visible.
        _secondaryPickingSprite.Color        = Util.ColorUtil.ChangeAlpha(_secondaryPickingSprite.Color, 0);

        if (_secondaryPickingSpriteBackground == null)
        {
          _secondaryPickingSpriteBackground = new GuiSpriteScalable(_view.MainPickingSpriteBackground, false);
          _secondaryPickingSpriteBackground.BaseScale = _view.Application.GuiScale;
        }

        _secondaryPickingSpriteBackground.X = (int) _position.x;
        _secondaryPickingSpriteBackground.Y = (int) _position.y;
        _secondaryPickingSpriteBackground.Visible = true;
      }

      // Cancelling a running unfocus keeps it from overwriting the focus progress.
      if(_unfocusEaser.IsEasing()) _unfocusEaser.Cancel();

      // Focused sprites get depths in the Ingame range; Unfocus restores the view's template
      // depths.
      _mainPickingSprite.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame) - 5;
      _mainPickingSpriteBackground.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame) - 4;

      if (_secondaryPickingSprite != null) 
      {
        _secondaryPickingSprite.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame) - 5;
        _secondaryPickingSpriteBackground.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame) - 4;
      }

      // Drives _lastFocusEaserValue from 0 to 1, sliding the main icon off the hotspot while the
      // backgrounds fade in.
      _focusEaser.Ease(0, 1, 0.25f);
    }

    //------------------------------------------------------------------------

    public void Unfocus()
    {
      // Assumes Focus has run at least once, because the backgrounds reordered and recoloured here
      // are created there.
      if (!_active) return;

      if(_focusEaser.IsEasing()) _focusEaser.Cancel();

      _mainPickingSprite.ZDepth = _view.BasePickingSprite.ZDepth;
      _mainPickingSpriteBackground.ZDepth = _view.MainPickingSpriteBackground.ZDepth;

      if (_secondaryPickingSprite != null)
      {
        // The +1 keeps the secondary pair one step from the main pair at the template depths.
        _secondaryPickingSprite.ZDepth = _view.BasePickingSprite.ZDepth + 1;

        _secondaryPickingSpriteBackground.ZDepth = _view.MainPickingSpriteBackground.ZDepth + 1;
      }

      // Runs the focus progress back from 1 to 0, returning the main icon to the hotspot;
      // Unfocusing reports true while this runs.
      _unfocusEaser.Ease(1, 0, 0.25f);
    }

    //------------------------------------------------------------------------

    private bool HasSecondaryExamine()
    {
      // True only when the main action is not already examine and the current state names an
      // examine sequence other than "none", so an EXAMINE item never gets a second examine icon.
      return _item.InteractionMode != InteractionMode.EXAMINE && _item.CurrentState.GetInteractionSequenceId("examine") != "none";
    }
    
    //------------------------------------------------------------------------

    private void EaseShow(ContinuesEaser easer)
    {
      // The easer's current value becomes the main icon's alpha; EaseHide does the same while
      // fading down.
      _mainPickingSprite.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSprite.Color, easer.Current);
    }

    //------------------------------------------------------------------------

    private void EaseHide(ContinuesEaser easer)
    {
      _mainPickingSprite.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSprite.Color, easer.Current);
    }

    //------------------------------------------------------------------------

    private void EaseFocus(ContinuesEaser easer)
    {
      // Stored so that later UpdateSpritePosition calls, including those from SetGuiPosition, use
      // the same progress.
      _lastFocusEaserValue = easer.Current;

      _pickingCircleBackground.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSpriteBackground.Color, easer.Current);
      _mainPickingSpriteBackground.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSpriteBackground.Color, easer.Current);

      // The Visible check limits the fade to a secondary icon that Focus has shown.
      if (_secondaryPickingSprite != null && _secondaryPickingSprite.Visible) _secondaryPickingSprite.Color = Util.ColorUtil.ChangeAlpha(_secondaryPickingSprite.Color, easer.Current);
      if(_secondaryPickingSpriteBackground != null && _secondaryPickingSpriteBackground.Visible) _secondaryPickingSpriteBackground.Color = Util.ColorUtil.ChangeAlpha(_secondaryPickingSpriteBackground.Color, easer.Current);

      UpdateSpritePosition();
    }

    //------------------------------------------------------------------------

    private void EaseUnfocus(ContinuesEaser easer)
    {
      // Mirrors EaseFocus, with the value falling from 1 to 0.
      _lastFocusEaserValue = easer.Current;

      _pickingCircleBackground.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSpriteBackground.Color, easer.Current);
      _mainPickingSpriteBackground.Color = Util.ColorUtil.ChangeAlpha(_mainPickingSpriteBackground.Color, easer.Current);

      if (_secondaryPickingSprite != null && _secondaryPickingSprite.Visible) _secondaryPickingSprite.Color = Util.ColorUtil.ChangeAlpha(_secondaryPickingSprite.Color, easer.Current);
      if (_secondaryPickingSpriteBackground != null && _secondaryPickingSpriteBackground.Visible) _secondaryPickingSpriteBackground.Color = Util.ColorUtil.ChangeAlpha(_secondaryPickingSpriteBackground.Color, easer.Current);

      // Repositioning on every step is what animates the main icon's slide back.
      UpdateSpritePosition();
    }

    //------------------------------------------------------------------------

    internal void UpdateInteractionMode()
    {
      // Refreshes the main icon after the item's interaction mode changes; needs the main icon to
      // exist.
      _mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.InteractionMode);
    }
  }
}
