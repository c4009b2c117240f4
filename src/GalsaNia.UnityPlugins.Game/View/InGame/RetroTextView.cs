/*
 * Shows spoken text as a stack of bordered labels drawn down from the top of the safe frame, each
 * revealed character by character. ShowText picks the label to write into, either a new one or the
 * current one when appending, and runs the typewriter coroutine on it. CreateLabel places a new
 * label below the existing ones and then UpdateLabels drops the oldest labels until the stack
 * fits. A scene change destroys every label and resets the current one. Init must run first, since
 * it creates the queue and loads the font settings.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.InGame {
	public class RetroTextView : AbstractScreenView {
        private const int LABEL_SPACE = 5;
		private Queue<Label> _labels;
        /// <summary>
        /// Counts LABEL_SPACE after every label, including the last.
        /// </summary>
        private int TotalHeight
        {
            get
            {
                int tH = 0;
                foreach (Label l in _labels)
                {
                    tH += l.Height;
                    tH += LABEL_SPACE;
                }
                return tH;
            }
        }

        private int MaxHeight
        {
            // The allowed height shrinks as the text scale grows. For example, a scale of 1 on a
            // 1000-pixel-high frame gives (0.86 - 0.2) * 1000 = 660.
            get { return (int) ((0.86f - 0.2f * GuiSystem.Application.TextScale) * GuiSystem.SafeFrame.ScreenRect.height); }
        }

		private SpokenTextSettings _settings = null;

		public RetroTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem) { }

        public override void Init()
        {
            _settings = GuiSystem.LoadGlobalSettings<SpokenTextSettings>("SpokenTextView/Settings");
			_labels = new Queue<Label>();
		}

        public override void Show()
        {
            foreach(Label l in _labels)
                l.Show();
        }

        public override void Hide()
        {
            foreach (Label l in _labels)
                l.Hide();
        }

        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
            base.OnSceneChangeRequested(request, actions);

            foreach (Label l in _labels)
				GuiElementFactory.Destroy(l);
			_labels.Clear();

			// With no current label, the next ShowText creates a fresh one even when asked to
			// append.
			_currentLabel = null;

		}

		private Label _currentLabel = null;
		internal void ShowText(SpokenTextAsset text, bool append, ApplicationActionCompleteCallback onDone)
		{
			if (!append || _currentLabel == null)
				_currentLabel = CreateLabel(text);
			else
				_currentLabel.Text += " ";

			GuiElementFactory.Application.RunAsync(AsyncShowText(Localize(text), _currentLabel, onDone));
		}

		/// <summary>
		/// Adds one character every 0.005 seconds, then waits half a second before reporting
		/// success.
		/// </summary>
		private IEnumerator AsyncShowText(string text, Label label, ApplicationActionCompleteCallback onDone) {
			for (int i = 0; i < text.Length; i++)
			{
				label.Text += text[i];
				yield return new WaitForSeconds(0.005f);
			}
			yield return new WaitForSeconds(0.5f);
			onDone(ApplicationActionResult.Success);
		}

		/// <summary>
		/// Trimming runs only when a label is created, while the new label is still empty. Every
		/// removal drops the oldest label and restacks the rest from y = 0.
		/// </summary>
		private void UpdateLabels() {
			while (TotalHeight > MaxHeight)
			{
				GuiElementFactory.Destroy(_labels.Dequeue());
				int y_start = 0;
				foreach(Label l in _labels) {
					l.Y = y_start;
					y_start += l.Height;
                    y_start += LABEL_SPACE;
				}
			}
		}

		public int WordWrapWidth
		{ get { return (int)(0.6f * GuiSystem.SafeFrame.ScreenRect.width); } }

		private Label CreateLabel(SpokenTextAsset asset)
		{
			Character speaker = asset.Speaker.ReferencedAsset as Character;

			// The format string contains no placeholder, so the asset id does not change the
			// element name.
			BorderedLabel label = GuiElementFactory.Create<BorderedLabel>(string.Format("SpokenTextView/SpokenText", asset.Id), GuiSystem.SafeFrame);

			label.WordWrapWidth = (int)(GuiSystem.SafeFrame.ScreenRect.width);
			label.WordWrapMode = GlyphMesh.WrapMode.Classic;

            // The new label starts below every queued label, each followed by LABEL_SPACE.
            int y_start = 0;
			foreach(Label l in _labels) {
				y_start += l.Height;
                y_start += LABEL_SPACE;
			}
			label.X = 0;
            label.Y = y_start;
			label.Text = "";
			label.Color = speaker.SpeechColor.ToUnityColor();
			// The highlight colour is the speech colour brightened by a quarter of white.
			label.HighColor = label.Color + Color.white * 0.25f;
            label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
			label.Visible = true;
			label.Pickable = false;

			// For example, a settings size of 20 at a text scale of 1.25 gives 25.
			label.FontSize = Mathf.FloorToInt(_settings.FontSize * GuiSystem.Application.TextScale);
			label.FontName = "shadow";
			label.HOrigin = Container.HorizontalAlignment.Left;
			label.VOrigin = Container.VerticalAlignment.Top;

			_labels.Enqueue(label);

			UpdateLabels();
			return label;
		}
	}
}
