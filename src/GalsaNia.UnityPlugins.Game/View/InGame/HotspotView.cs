/*
 * Shows pickable hotspots for the interactable scene objects near the screen. While active, Update
 * syncs the hotspot list with the scene manager's interactable objects each frame. Under mouse
 * input (neither controller nor touch), each hotspot also gets a GuiSprite that fades and grows
 * in, then wobbles repeatedly while positioned at the object's focus point. After Hide, each
 * sprite is destroyed, along with its hotspot, when its current wobble finishes. The view hides
 * itself when the active game control blocks interaction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using System;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
	public class HotspotView : AbstractScreenView
	{
		/// <summary>
		/// Target size of a hotspot sprite in pixels, and the total margin by which the screen is
		/// widened for visibility tests.
		/// </summary>
		const int SIZE = 64;

		/// <summary>
		/// Lazily yields the scene object of each current hotspot, and UpdateActiveHotspots tests
		/// membership against it with Linq Contains.
		/// </summary>
		public IEnumerable<LogicSceneObjectBase> Hotspots
		{
			get
			{
				foreach(Hotspot hotspot in _hotspots)
					yield return hotspot.SceneObject;
			}
		}

		public EventUtil<EventHandler> OnShow = new EventUtil<EventHandler>();
		public EventUtil<EventHandler> OnHide = new EventUtil<EventHandler>();

		private bool _active = false;

		private SceneManager _sceneManager = null;
		private List<Hotspot> _hotspots = new List<Hotspot>();
		private Dictionary<LogicSceneObjectBase, GuiSprite> _hotspotSprites = new Dictionary<LogicSceneObjectBase, GuiSprite>();
		private Dictionary<InteractionMode, Texture> _interactionIcons = new Dictionary<InteractionMode, Texture>();

		/// <summary>
		/// Reused buffers, so the lists are not reallocated every frame. _tempHotspots also allows
		/// _hotspots to be modified while iterating.
		/// </summary>
		private List<LogicSceneObjectBase> _tempSceneObjects = new List<LogicSceneObjectBase>();
		private List<Hotspot> _tempHotspots = new List<Hotspot>();
		

		public HotspotView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem)
		{
		}
		/// <summary>
		/// Must run before Update, because UpdateActiveHotspots relies on _sceneManager. A second
		/// call throws on the duplicate icon keys.
		/// </summary>
		public override void Init()
		{
			_sceneManager = GuiSystem.Application.SceneManager;


			_interactionIcons.Add(InteractionMode.EXAMINE, GuiSystem.GetTexture("ControllerPicking/Examine"));
			_interactionIcons.Add(InteractionMode.TAKE, GuiSystem.GetTexture("ControllerPicking/Take"));
			_interactionIcons.Add(InteractionMode.USE, GuiSystem.GetTexture("ControllerPicking/Use"));
			_interactionIcons.Add(InteractionMode.TALK, GuiSystem.GetTexture("ControllerPicking/Talk"));
			_interactionIcons.Add(InteractionMode.LEAVE, GuiSystem.GetTexture("ControllerPicking/Leave"));
		}


		public override void Show()
        {
            _active = true;
			OnShow.Invoke(this, EventArgs.Empty);
        }

		public override void Hide()
        {
            _active = false;
			OnHide.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Moves the InteractableChanged subscription from the old control to the new one, so only
		/// the current control can hide this view.
		/// </summary>
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext,UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

			if(oldControl != null)
				oldControl.InteractableChanged -= OnInteractableChanged;
			if(newControl != null)
				newControl.InteractableChanged += OnInteractableChanged;
		}

		public override void Update(float deltaTime)
        {
			base.Update(deltaTime);

			// Sprite positions keep updating while inactive, so sprites still fading out or
			// finishing a wobble follow their objects.
			if(!GuiSystem.IsControllerInput() && !GuiSystem.IsTouchInput())
				UpdatePosition();
			if(_active)
            	UpdateActiveHotspots();
        }

		/// <summary>
		/// Uses the hotspot position, while sprites are placed at the focus position. For a
		/// 1920x1080 screen at (0,0), the test rectangle spans (-32,-32) to (1952,1112).
		/// </summary>
		private bool IsItemVisible(LogicSceneObjectBase item)
		{
			Vector2 itemScreenPosition = GuiSystem.WorldToScreenPosition(item.GetHotspotPosition());
			Rect screenEnlarged = new Rect(GuiSystem.Screen.ScreenRect.x - SIZE/2, GuiSystem.Screen.ScreenRect.y - SIZE/2, GuiSystem.Screen.ScreenRect.width + SIZE, GuiSystem.Screen.ScreenRect.height + SIZE);
			return screenEnlarged.Contains(itemScreenPosition);
		}

		void UpdateActiveHotspots()
		{
			_tempSceneObjects.Clear();
			_tempSceneObjects.AddRange(_sceneManager.GetInteractableObjects());
			_tempHotspots.Clear();
			_tempHotspots.AddRange(_hotspots);

			// remove hotspots without adventure object
			foreach(Hotspot hotspot in _tempHotspots)
			{
				// Drops hotspots whose object is no longer interactable or has left the enlarged
				// screen. Any sprite is destroyed immediately, without waiting for its hide effect
				// to finish.
				if(!_tempSceneObjects.Contains(hotspot.SceneObject) || !IsItemVisible(hotspot.SceneObject))
				{
					if(!GuiSystem.IsControllerInput() && !GuiSystem.IsTouchInput() && _hotspotSprites.ContainsKey(hotspot.SceneObject))
					{
						_hotspotSprites[hotspot.SceneObject].Hide(false);
						GuiElementFactory.Destroy(_hotspotSprites[hotspot.SceneObject], false);
						_hotspotSprites.Remove(hotspot.SceneObject);
					}
					_hotspots.Remove(hotspot);
				}
			}


			// add hotspots for new adventure objects
			GuiSprite guiSprite;
			foreach(LogicSceneObjectBase sceneObject in _tempSceneObjects)
			{
				// Creates a hotspot only for a visible object that does not have one yet. Sprites
				// exist only under mouse input, so elsewhere a hotspot has no sprite.
				if(!Hotspots.Contains(sceneObject) && IsItemVisible(sceneObject))
				{
					if(!GuiSystem.IsControllerInput() && !GuiSystem.IsTouchInput()) {
						guiSprite = GuiElementFactory.Create<GuiSprite>(string.Format("{0}/Hostspot({1})", Name, sceneObject.Asset.Id), GuiSystem.Screen);
						guiSprite.Pickable = false;
						guiSprite.VOrigin = Container.VerticalAlignment.Center;
						guiSprite.HOrigin = Container.HorizontalAlignment.Center;
						guiSprite.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, false, true));
						guiSprite.AddShowEffect(new EaseEaseEffect("Width", 0,128, 0.3f, 0, SIZE, 0.5f, true));
						guiSprite.AddShowEffect(new EaseEaseEffect("Height",0,128, 0.3f, 0, SIZE, 0.5f, true));
						guiSprite.AddEffect("wobble", new EaseEaseEffect("Width", 64, 128, 0.3f, 64, 64, 0.5f, false));
						guiSprite.AddEffect("wobble", new EaseEaseEffect("Height", 64, 128, 0.3f, 64, 64, 0.5f, false));
						guiSprite.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, false, true));
						// Chains the "show" effect into the repeating "wobble" in
						// OnEffectDoneHandler.
						guiSprite.OnEffectDone += OnEffectDoneHandler;
						guiSprite.Show(false);
						_hotspotSprites.Add(sceneObject, guiSprite);
					}
					_hotspots.Add(new Hotspot(GuiSystem, sceneObject));
				}
			}
		}

		void UpdatePosition()
		{
			foreach(Hotspot hotspot in _hotspots)
			{
				if(!_hotspotSprites.ContainsKey(hotspot.SceneObject))
					continue;
				_hotspotSprites[hotspot.SceneObject].X = hotspot.X;
				_hotspotSprites[hotspot.SceneObject].Y = hotspot.Y;
				// Updated every frame, so a changed interaction mode swaps the icon. A mode
				// without an icon keeps the previous texture.
				if(_interactionIcons.ContainsKey(hotspot.SceneObject.Asset.InteractionMode))
					_hotspotSprites[hotspot.SceneObject].TextureAtlas = _interactionIcons[hotspot.SceneObject.Asset.InteractionMode];
			}
		}

		/// <summary>
		/// Any completed effect other than "show" or "hide" counts as the end of a wobble. While
		/// active, the wobble restarts; otherwise the sprite is destroyed and its hotspot removed.
		/// </summary>
		public void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
		{
			if(args.Value == "hide")
				return;

			GuiSprite sprite = sender as GuiSprite;
			if(args.Value == "show")
				sprite.StartEffect("wobble");
			else 
			{
				if(_active) 
					sprite.StartEffect("wobble");	
				else
				{
					sprite.Hide(false);
					GuiElementFactory.Destroy(sprite, false);
					if(_hotspotSprites.ContainsValue(sprite))
					{
						LogicSceneObjectBase sceneObject = _hotspotSprites.Single(hotspot => hotspot.Value == sprite).Key;
						_hotspotSprites.Remove(sceneObject);
						Hotspot removedHotspot = _hotspots.Single(h => h.SceneObject == sceneObject);
						_hotspots.Remove(removedHotspot);
					}
				}
			}
		}

		/// <summary>
		/// Tracks one scene object and computes its screen position anew on each access, so the
		/// coordinates follow camera movement.
		/// </summary>
		private class Hotspot : IComparable<Hotspot>
		{
			private GuiSystem _guiSystem;
			public LogicSceneObjectBase SceneObject {get; private set;}

			public Hotspot(GuiSystem guiSystem, LogicSceneObjectBase sceneObject)
			{
				_guiSystem = guiSystem;
				SceneObject = sceneObject;
			}

			public int X
			{
				get
				{
				 	return Mathf.RoundToInt(ScreenPosition.x);
				}
			}

			public int Y
			{
				get
				{
				 	return Mathf.RoundToInt(ScreenPosition.y);
				}
			}

			public Vector2 ScreenPosition
			{
				get
				{
					return _guiSystem.WorldToScreenPosition(SceneObject.GetFocusPosition());
				}
			}

			/// <summary>
			/// Orders hotspots by rounded screen X, then by Y.
			/// </summary>
			public int CompareTo(Hotspot other)
			{
				if(X!=other.X) return X - other.X;
				return Y - other.Y;
			}

			public override string ToString ()
			{
				return string.Format ("Hotspot({0})[{1}]", SceneObject.Identifier, ScreenPosition);
			}
		}

		public bool IsActive
		{
			get
			{
				return _active;
			}
		}

		/// <summary>
		/// When the game control forbids interaction, an active view hides. Sprites then disappear
		/// as their wobbles finish.
		/// </summary>
		private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
        {
            if(!args.MayInteract() && IsActive)
                Hide();
        }
	}
}
