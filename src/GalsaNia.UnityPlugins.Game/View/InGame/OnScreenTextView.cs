/*
 * Keeps on-screen texts keyed by id, each built from a localized text asset either as markup
 * parsed into a container or as a plain label placed by fractional coordinates. Init must run
 * before Add, since it loads the settings and the markup parser that label creation and parsing
 * use. On a game context change every text is destroyed, and the new game state's persistent texts
 * are recreated on the default screen. The class also serves the markup parser as a resource
 * provider, supplying text styles from settings and resources from the Choices folder.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Gui;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using GalsaNia.UnityPlugins.Game.View.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TextAsset = GalsaNia.Game.Core.Assets.TextAsset;

namespace GalsaNia.UnityPlugins.Game.View.InGame {
	public class OnScreenTextView : AbstractScreenView, IGuiMarkupResourceProvider {
		// Settings
		private OnScreenTextSettings _settings = null;

		// Texts
		private Dictionary<string, AbstractGuiElement> _texts = new Dictionary<string, AbstractGuiElement>();

		// Parser for markup
		private GuiMarkupParser _parser = null;

		public OnScreenTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem) { }

		public override void Init() {
			_settings = GuiSystem.LoadGlobalSettings<OnScreenTextSettings>(Name + "/Settings");
			_parser = CreateMarkupParser(this);
		}

		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl) {
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

			// Old texts are removed first, because Add skips ids that are already present.
			Clear();

			if (newContext != null) {
				foreach (GameState.PersistentOnScreenText pt in newContext.GameState.GetPersistentOnScreenTexts()) {
					TextAsset textAsset = PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(pt.assetId);

					if (textAsset != null) Add(pt.assetId, textAsset, pt.x, pt.y, string.Empty);
				}
			}
		}
		
		public override void Show() {
			// Elements that are not Containers are skipped.
			foreach (AbstractGuiElement text in _texts.Values) if (text is Container) (text as Container).Show(true);
		}
		
		public override void Hide() {
			foreach (AbstractGuiElement text in _texts.Values) if (text is Container) (text as Container).Hide(true);
		}
		
		/// <summary>
		/// Hides, then destroys every element and empties the dictionary, so the same ids can be
		/// added again.
		/// </summary>
		public void Clear() {
			Hide();
			
			foreach (AbstractGuiElement elem in _texts.Values) GuiElementFactory.Destroy(elem, true);

			_texts.Clear();
		}
		
		public void Add(string id, TextAsset textAsset, float x, float y, string targetScreen, object[] values = null) {
			// A null id or one already present makes the call do nothing, so the first text added
			// under an id stays.
			if (id != null && !_texts.ContainsKey(id)) {
				AbstractGuiElement parent = GetTargetScreen(targetScreen);

				string text = Localize(textAsset);
				// values fill the format placeholders in the localized text, e.g. "{0} left" with
				// {3} gives "3 left".
				if (values != null) text = string.Format(text, values);

				if (_parser.IsMarkup(text)) {
					AbstractGuiElement element = _parser.CreateFromMarkup(text, parent);

					Container container = (element as Container);
					if(container != null) container.Show(false);
					
					_texts.Add(id, container);
				} else {
					_texts.Add(id, CreateDefaultLabel(text, x, y, string.Format("{0}/Label({1})", Name, id), parent));
				}
			}
		}

		/// <summary>
		/// Returns the Screen of the first GuiScreen whose Identifier equals id; an empty id or no
		/// match falls back to the main GUI screen.
		/// </summary>
		private AbstractGuiElement GetTargetScreen(string id) {
			if (!string.IsNullOrEmpty(id)) {
				foreach (GuiScreen screen in GameObject.FindObjectsOfType<GuiScreen>()) {
					if (screen.Identifier.Equals(id)) return screen.Screen;
				}
			}

			return GuiSystem.Screen;
		}
		
		private AbstractGuiElement CreateDefaultLabel(string text, float x, float y, string name, AbstractGuiElement parent) {
			Label label = GuiElementFactory.Create<Label>(name, parent);

			label.ChunkProvider = GuiElementFactory.CreateChunkProviderForLabel(label);

			label.FontSize = Mathf.FloorToInt(_settings.DefaultFontSize * GuiSystem.Application.TextScale);
			label.Color = Color.white;
			label.HOrigin = Container.HorizontalAlignment.Center;
			label.VOrigin = Container.VerticalAlignment.Center;

			// x and y are fractions of the parent's size, e.g. x 0.5 on a 1920-wide parent gives
			// 960.
			label.X = Mathf.RoundToInt(x * parent.ScreenRect.width);
			label.Y = Mathf.RoundToInt(y * parent.ScreenRect.height);
			label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
			label.Text = text;

			label.Substantial = false;
			label.Pickable = false;

			// On the main screen the position is recomputed against the safe frame and wrapped to
			// MaxWidth of the screen width. The label is then moved off visible elements and
			// clamped inside the screen.
			if (GuiSystem.Screen == parent) {
				label.X = (int) (x * GuiSystem.SafeFrame.ScreenRect.width);
				label.Y = (int) (y * GuiSystem.SafeFrame.ScreenRect.height);

				label.WordWrapMode = GlyphMesh.WrapMode.Block;
				label.WordWrapWidth = Mathf.RoundToInt(GuiSystem.Screen.Width * _settings.MaxWidth);

				// Make sure on screen texts do not overlap with visible gui elements
				Utilities.ClampAndAvoid(label, GuiSystem.SafeFrame.ScreenRect, Utilities.GetAllVisibleRects(GuiSystem.Screen));

				// Make sure the maximized on screen text does not fall outside the screen
				Utilities.Clamp(label, GuiSystem.Screen.ScreenRect);
			}
					
			return label;
		}

		public void Remove(string id) {
			if (_texts.ContainsKey(id)) {
				// A markup container is hidden before it is destroyed; an unknown id is ignored.
				Container container = (_texts[id] as Container);
				if (container != null) container.Hide(false);

				GuiElementFactory.Destroy(_texts[id], true);
				_texts.Remove(id);
			}
		}

		public TextStyle GetTextStyle(string styleName) {
			// Returns the first style with a matching name, or null when none matches.
			return _settings.Styles.Where(entry => entry.Name == styleName).FirstOrDefault();
		}

		public Texture GetTexture(string name) {
			Debug.Log("OnScreenTextView.GetResource(" + name + ")");
			Texture result = LoadResource<Texture>("Choices/" + name);
			if (result == null) Debug.LogWarning("result == null");
			return result;
		}

		public T GetResource<T>(string id) where T : UnityEngine.Object {
			return LoadResource<T>("Choices/" + id);
		}

		public EventHandler GetClickedEventHandeler() {
			throw new NotSupportedException();
		}

		public EventHandler<ItemEventArgs<bool>> GetPickedEventHandeler() {
			throw new NotSupportedException();
		}

	}
}
