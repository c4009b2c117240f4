/*
 * Drives the cursor image and a floating sprite that shows the inventory item currently held in
 * the game context. Init loads one texture per cursor type (skipped for touch input) and applies
 * the Default style. After that, event handlers pick the style: mouse-over, hand-item and
 * sequence-blocking events from the current GameContext, plus application-state changes. The
 * chosen style is kept in _activeCursor. Each frame while enabled, OnUpdate moves the software
 * cursor and hand-item sprite to Position and toggles Default/Selected over GUI interactables.
 * Config changes call Enable for Classic or Touch input and Disable for Controller input.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;
using Screen = UnityEngine.Screen;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// GuiSystem is declared as required because Position and the hand-item sprite both go through
	/// Application.GuiSystem.Screen.
	/// </summary>
	[RequireApplicationComponent(typeof(GuiSystem))]
	public class MouseCursor : AbstractApplicationComponent
	{
		/// <summary>
		/// Undefined is the starting value of _activeCursor, so the first SetCursorStyle(Default)
		/// call in Init always takes effect.
		/// </summary>
		public enum MouseCursorType
		{
			Undefined = 0,
			Default = 101,
			Examine = 102,
			Leave = 103,
			Selected = 104,
			Skip = 105,
			Take = 106,
			Use = 107,
			Wait = 108,
			Talk = 109,
			UsedBy = 110
		}

		/// <summary>
		/// Init creates the software cursor sprite only when this returns false.
		/// </summary>
		public bool HardwareCursorSupported
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// Position of the mouse cursor on screen.
        /// Returns null if not available.
        /// </summary>
        public Vector2? Position
        {
            get
            {
                // Converts the input manager's target-space cursor position to GUI screen
                // coordinates, or yields null when the input manager has no position.
                return
                Application.InputManager.CursorPosition == null || !Application.InputManager.CursorPosition.HasValue
                    ? (Vector2?) null
                    : Application.GuiSystem.Screen.TargetToScreen(Application.InputManager.CursorPosition.Value);
            }
        }

		private const float FADE_IN_TIME = 0.3f;

		private const float FADE_OUT_TIME = 0.3f;

		private const float FADE_FROM = 0f;

		private const float FADE_TO = 1f;

		private const int HAND_ITEM_OFFSET = 20;

		private const int HAND_ITEM_OFFSET_TOUCH = -96;

		private const int SIZE = 64;

		/// <summary>
		/// Selected reuses the "cursor_useby" texture; Undefined has no entry, so selecting it
		/// leaves the OS cursor image as it was.
		/// </summary>
		private Dictionary<MouseCursorType, string> _cursorTextureNames = new Dictionary<MouseCursorType, string>
		{
			{
				MouseCursorType.Default,
				"cursor_default"
			},
			{
				MouseCursorType.Examine,
				"cursor_examine"
			},
			{
				MouseCursorType.Skip,
				"cursor_skip"
			},
			{
				MouseCursorType.Take,
				"cursor_take"
			},
			{
				MouseCursorType.Use,
				"cursor_use"
			},
			{
				MouseCursorType.UsedBy,
				"cursor_useby"
			},
			{
				MouseCursorType.Wait,
				"cursor_wait"
			},
			{
				MouseCursorType.Talk,
				"cursor_talk"
			},
			{
				MouseCursorType.Leave,
				"cursor_exit"
			},
			{
				MouseCursorType.Selected,
				"cursor_useby"
			}
		};

		/// <summary>
		/// Filled by Init; stays empty under touch input, in which case SetCursorStyle only records
		/// the style.
		/// </summary>
		private Dictionary<MouseCursorType, Texture> _cursorTextures = new Dictionary<MouseCursorType, Texture>();

		/// <summary>
		/// Created only by InitSoftwareCursor; while null, UpdateCursor does nothing.
		/// </summary>
		private GuiSprite _softwareMouseCursor = null;

		private MouseCursorType _activeCursor = MouseCursorType.Undefined;

		/// <summary>
		/// Starts true, so Enable does nothing until Disable has run once.
		/// </summary>
		private bool _enabled = true;

		/// <summary>
		/// Hover modes without an entry keep the Default style in UpdateCursorStyle; MOVE_TO and
		/// NONE map to Default explicitly.
		/// </summary>
		private Dictionary<InteractionMode, MouseCursorType> _cursorStyles = new Dictionary<InteractionMode, MouseCursorType>
		{
			{
				InteractionMode.MOVE_TO,
				MouseCursorType.Default
			},
			{
				InteractionMode.EXAMINE,
				MouseCursorType.Examine
			},
			{
				InteractionMode.TAKE,
				MouseCursorType.Take
			},
			{
				InteractionMode.USE,
				MouseCursorType.Use
			},
			{
				InteractionMode.USED_BY,
				MouseCursorType.UsedBy
			},
			{
				InteractionMode.TALK,
				MouseCursorType.Talk
			},
			{
				InteractionMode.LEAVE,
				MouseCursorType.Leave
			},
			{
				InteractionMode.NONE,
				MouseCursorType.Default
			}
		};

		/// <summary>
		/// Last style computed from game state, written by UpdateCursorStyle and
		/// OnApplicationStateChanged.
		/// </summary>
		private MouseCursorType _requiredCursorStyle = MouseCursorType.Default;

		private GuiSpriteScalable _handItem = null;

		public MouseCursor(AbstractGameApplication application)
			: base(application)
		{
		}

		public override void Init()
		{
			if (!HardwareCursorSupported)
			{
				InitSoftwareCursor();
			}
			// Textures must be loaded before SetCursorStyle below, or the Default image would not
			// be applied.
			if (Application.Config.Data.Input != Config.InputType.Touch)
			{
				foreach (KeyValuePair<MouseCursorType, string> cursorTextureName in _cursorTextureNames)
				{
					// For example, Default loads "GUI/Cursor/cursor_default"; the result is later
					// cast back to Texture2D for Cursor.SetCursor.
					_cursorTextures[cursorTextureName.Key] = Application.ResourceManager.GetResource<Texture2D>("GUI/Cursor/" + cursorTextureName.Value);
				}
			}
			SetCursorStyle(MouseCursorType.Default);
			UpdateControllerHandItem();
			base.Init();
		}
		
        #region Handitem

		/// <summary>
		/// Under controller input, the sprite is pinned near the bottom-right corner at (-355,
		/// -100) with centred origin, and two "wobble" effects pulse its width and height;
		/// OnEffectDoneHandler restarts them. Otherwise it is anchored top-left so UpdateHandItem's
		/// X/Y track the pointer, and the wobble group and handler are removed.
		/// </summary>
		void UpdateControllerHandItem()
		{
			if (Application.InputManager.IsController())
			{
				_HandItem.VAnchor = Container.VerticalAlignment.Bottom;
				_HandItem.VOrigin = Container.VerticalAlignment.Center;
				_HandItem.HAnchor = Container.HorizontalAlignment.Right;
				_HandItem.HOrigin = Container.HorizontalAlignment.Center;
				_HandItem.X = -355;
				_HandItem.Y = -100;
				_HandItem.AddEffect("wobble", new EaseEaseEffect("Width", 64f, 128f, 0.3f, 64f, 64f, 0.5f, false));
				_HandItem.AddEffect("wobble", new EaseEaseEffect("Height", 64f, 128f, 0.3f, 64f, 64f, 0.5f, false));
				_HandItem.OnEffectDone += OnEffectDoneHandler;
			}
			else
			{
				_HandItem.VAnchor = Container.VerticalAlignment.Top;
				_HandItem.VOrigin = Container.VerticalAlignment.Top;
				_HandItem.HAnchor = Container.HorizontalAlignment.Left;
				_HandItem.HOrigin = Container.HorizontalAlignment.Left;
				_HandItem.OnEffectDone -= OnEffectDoneHandler;
				_HandItem.RemoveEffectGroup("wobble");
			}
		}
        
        /// <summary>
        /// Creates the sprite on first access: hidden, not pickable, with 0.5 s alpha fades for
        /// show and hide. On every access its BaseScale is resynced to Application.GuiScale, so
        /// scale changes apply without rebuilding it.
        /// </summary>
        private GuiSpriteScalable _HandItem
        {
            get
            {
                if (this._handItem == null)
                {
                    this._handItem = new GuiSpriteScalable(
                        Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("MouseCursor/HandItem", Application.GuiSystem.Screen), true);

                    _handItem.Visible = false;
                    _handItem.Pickable = false;

                    _handItem.AddShowEffect(EffectFactory.AlphaFadeIn(.5f, false, true));
                    _handItem.AddHideEffect(EffectFactory.AlphaFadeOut(.5f, false, true));
                }

                if (_handItem.BaseScale != Application.GuiScale)
                {
                    _handItem.BaseScale = Application.GuiScale;
                }

                return _handItem;
            }
        }
        #endregion

		/// <summary>
		/// Acts only for Classic or Touch input, and only when currently disabled. The OS cursor is
		/// hidden for touch and shown for classic. The forced SetCursorStyle reapplies the stored
		/// style's texture even though _activeCursor is unchanged.
		/// </summary>
		public void Enable()
		{
			if ((Application.Config.Data.Input == Config.InputType.Classic || Application.Config.Data.Input == Config.InputType.Touch) && !_enabled)
			{
				UpdateControllerHandItem();
				_enabled = true;
				ShowHandItem();
				if (Application.Config.Data.Input == Config.InputType.Touch)
				{
					Screen.showCursor = false;
				}
				else
				{
					Screen.showCursor = true;
				}
				SetCursorStyle(_activeCursor, true);
			}
		}

		/// <summary>
		/// Calling this again while disabled returns at once; otherwise it hides the hand item and
		/// the OS cursor.
		/// </summary>
		public void Disable()
		{
			if (!_enabled)
			{
				return;
			}
			UpdateControllerHandItem();
			HideHandItem();
			_enabled = false;
			Screen.showCursor = false;
		}

		public bool IsEnabled()
		{
			return _enabled;
		}

		private void InitSoftwareCursor()
		{
			// Starts centred on the current resolution and is not pickable; the OS cursor stays
			// visible only in the editor.
			_softwareMouseCursor = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("MouseCurser/SoftwareMouseCursor", Application.GuiSystem.SafeFrame);
			_softwareMouseCursor.X = Application.CurrentResolution.width / 2;
			_softwareMouseCursor.Y = Application.CurrentResolution.height / 2;
			_softwareMouseCursor.Pickable = false;
			Screen.showCursor = global::UnityEngine.Application.isEditor;
		}

		/// <summary>
		/// Does nothing when the style is unchanged unless force is set. The style is recorded even
		/// when no texture exists for it; the hotspot Vector2.zero is the texture's top-left
		/// corner.
		/// </summary>
		protected void SetCursorStyle(MouseCursorType cursor, bool force = false)
		{
			if (_activeCursor != cursor || force)
			{
				_activeCursor = cursor;
				if (_cursorTextures.ContainsKey(_activeCursor))
				{
					UnityEngine.Cursor.SetCursor(_cursorTextures[_activeCursor] as Texture2D, Vector2.zero, CursorMode.Auto);
				}
			}
		}

		public MouseCursorType GetActiveCursorStyle()
		{
			return _activeCursor;
		}

		public override void OnUpdate()
		{
			// Disabled (controller) mode skips all per-frame cursor work.
			if (_enabled)
			{
				UpdateCursor();
				UpdateHandItem();
				UpdateSelectedInteractable();
			}
		}

		/// <summary>
		/// Touch offsets scale with the GUI: at GuiScale 1.5, a finger at (400,300) gives (400-144,
		/// 300-144) = (256,156), above and left of the finger. Mouse offsets are a fixed +20 px:
		/// (400,300) gives (420,320).
		/// </summary>
		private void UpdateHandItem()
		{
			if (_HandItem.Visible && Position.HasValue)
			{
				Vector2 value = Position.Value;
				if (Application.InputManager.IsTouch())
				{
					_HandItem.X = Mathf.RoundToInt(value.x + -96f * Application.GuiScale);
					_HandItem.Y = Mathf.RoundToInt(value.y + -96f * Application.GuiScale);
				}
				else
				{
					_HandItem.X = (int)value.x + 20;
					_HandItem.Y = (int)value.y + 20;
				}
			}
		}

		private void UpdateCursor()
		{
			if (_softwareMouseCursor != null && Position.HasValue)
			{
				Vector2 value = Position.Value;
				_softwareMouseCursor.X = (int)value.x;
				_softwareMouseCursor.Y = (int)value.y;
			}
		}

		/// <summary>
		/// Runs only when nothing is held or hovered in the game. It switches Default to Selected
		/// while the GUI or book view reports a picked interactable, and back again when none is
		/// picked. Styles such as Skip or Wait are left alone.
		/// </summary>
		private void UpdateSelectedInteractable()
		{
			if (Context != null && Context.HandItem == null && Context.MouseOverItem == null)
			{
				if (Application.GuiSystem.PickedInteractable() || Application.BookView.PickedInteractable())
				{
					if (_activeCursor != MouseCursorType.Selected && _activeCursor == MouseCursorType.Default)
					{
						SetCursorStyle(MouseCursorType.Selected);
					}
				}
				else if (_activeCursor != MouseCursorType.Default && _activeCursor == MouseCursorType.Selected)
				{
					SetCursorStyle(MouseCursorType.Default);
				}
			}
		}

		public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{
			// Leaving Ingame drops any held item.
			if (newState != ApplicationState.Ingame && Context != null && Context.HandItem != null)
			{
				Context.HandItem = null;
			}
			_requiredCursorStyle = GetApplicationStateMouseCursorType(newState);
			SetCursorStyle(_requiredCursorStyle);
		}

		/// <summary>
		/// Order matters. A blocking sequence in game yields Skip, Loading yields Wait, and every
		/// other state yields Default.
		/// </summary>
		private MouseCursorType GetApplicationStateMouseCursorType(ApplicationState state)
		{
			if (state == ApplicationState.Ingame && Context != null && Context.SequencePlayer.IsBlocking)
			{
				return MouseCursorType.Skip;
			}
			if (state == ApplicationState.Loading)
			{
				return MouseCursorType.Wait;
			}
			return MouseCursorType.Default;
		}

		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
		{
			// Input types other than these three leave the enabled state unchanged.
			if (newConfig.Input == Config.InputType.Classic || newConfig.Input == Config.InputType.Touch)
			{
				Enable();
			}
			else if (newConfig.Input == Config.InputType.Controller)
			{
				Disable();
			}
		}

		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			// Handlers are detached from the old context before being attached to the new one, so
			// events from a replaced context no longer change the cursor.
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			if (oldContext != null)
			{
				oldContext.MouseOverItemChanged -= OnMouseOverItemChanged;
				oldContext.HandItemChanged -= OnHandItemChanged;
				oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
			}
			if (newContext != null)
			{
				newContext.MouseOverItemChanged += OnMouseOverItemChanged;
				newContext.HandItemChanged += OnHandItemChanged;
                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
			}
		}

		private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
		{
            // if we now are blocking an action sequence
            if (e.Blocking)
            {
                // show the skip cursor
                SetCursorStyle(MouseCursorType.Skip);
            }
            // we are just unblocking and therefore need to update our cursor style for mouseover
            else
            {
                UpdateCursorStyle();
            }
		}

		private void OnMouseOverItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
		{
			UpdateCursorStyle();
		}

		/// <summary>
		/// Returns early while a sequence blocks, so Skip stays shown. Priority: UsedBy when the
		/// hovered item can interact with the held item; otherwise the hovered item's mapped
		/// interaction mode, if it has mouse-over text; otherwise Default. Example: no held item
		/// and hovering a TALK item with text gives Talk.
		/// </summary>
		private void UpdateCursorStyle()
		{
			if (Application.GameContext.SequencePlayer.IsBlocking)
			{
				return;
			}
			_requiredCursorStyle = MouseCursorType.Default;
			if (Context.MouseOverItem != null && Context.HandItem != null && Context.MouseOverItem.Logic.CanInteractWith(Context.HandItem))
			{
				_requiredCursorStyle = MouseCursorType.UsedBy;
			}
			else if (Context.MouseOverItem != null && Context.MouseOverItem.GetCurrentMouseOverText(Context.HandItem) != null)
			{
				InteractionMode interactionMode = Context.MouseOverItem.InteractionMode;
				if (_cursorStyles.ContainsKey(interactionMode) && _requiredCursorStyle != _cursorStyles[interactionMode])
				{
					_requiredCursorStyle = _cursorStyles[interactionMode];
				}
			}
			SetCursorStyle(_requiredCursorStyle);
		}

		/// <summary>
		/// A new item with a hidden sprite fades in through ShowHandItem. If the sprite is already
		/// visible, only its icon is swapped. A cleared item hides the sprite.
		/// </summary>
		private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
		{
			if (Context.HandItem != null)
			{
				if (!_HandItem.Visible)
				{
					ShowHandItem();
				}
				else
				{
					_HandItem.TextureAtlas = Application.ResourceManager.GetInventoryIcon(PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(Context.HandItem.Id));
				}
			}
			else if (_HandItem.Visible)
			{
				HideHandItem();
			}
		}

		private void ShowHandItem()
		{
			if (Context != null && Context.HandItem != null)
			{
				_HandItem.TextureAtlas = Application.ResourceManager.GetInventoryIcon(PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(Context.HandItem.Id));
				// An item whose icon lookup returns no atlas is never shown.
				if (_HandItem.TextureAtlas != null)
				{
					_HandItem.Show();
				}
			}
		}

		private void HideHandItem()
		{
			if (_HandItem.Visible)
			{
				_HandItem.Hide();
			}
		}

		/// <summary>
		/// Restarting on both "show" and "wobble" completion loops the wobble for as long as the
		/// sprite is shown; a finished hide does not restart it.
		/// </summary>
		private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
		{
			if (args.Value == "show" || args.Value == "wobble")
			{
				_HandItem.StartEffect("wobble");
			}
		}

		internal void Unlock()
		{
			Screen.lockCursor = false;
		}

		internal void Lock()
		{
			Screen.lockCursor = true;
		}
	}
}
