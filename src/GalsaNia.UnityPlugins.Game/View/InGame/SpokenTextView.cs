using UnityEngine;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.View.Properties;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    /// <summary>
    /// This view displays spoken text.
    /// </summary>
    public class SpokenTextView : AbstractScreenView
    {
        /// <summary>
        /// The spoken text settings.
        /// </summary>
        private SpokenTextSettings _settings = null;

        /// <summary>
        /// The cached spoken text labels.
        /// </summary>
        private Dictionary<string, BorderedLabel> _spokenTexts = new Dictionary<string, BorderedLabel>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guiElementFactory">The gui element factory.</param>
        /// <param name="guiSystem">The gui system.</param>
        public SpokenTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) :
            base(guiElementFactory, guiSystem)
        {
            // Do nothing.
        }

        /// <summary>
        /// Initializes this view.
        /// </summary>
        public override void Init()
        {
            _settings = GuiSystem.LoadGlobalSettings<SpokenTextSettings>(Name + "/Settings");
        }

        /// <summary>
        /// The max width of the spoken text.
        /// </summary>
        public int WordWrapWidth
        {
            get
            {
                int width = Mathf.FloorToInt(GuiSystem.SafeFrame.ScreenRect.width);
                if (GuiSystem.Application.InGameViewManager.InventoryView.IsActive)
                {
                    // An open inventory covers part of the screen, so the bubble may not wrap
                    // wider than what remains.
                    width -= GuiSystem.Application.InGameViewManager.InventoryView.BackgroundScreenWidth;
                }
                // Capped at (0.4 + 0.2 * TextScale) of the safe frame width. With a safe width of
                // 1000, TextScale 1 gives 600 and TextScale 3 gives the full 1000.
                return Mathf.Min(width, (int)((0.4f + 0.2f * GuiSystem.Application.TextScale) * GuiSystem.SafeFrame.ScreenRect.width));
            }
        }

        /// <summary>
        /// Shows the asset text.
        /// </summary>
        /// <param name="asset">The spoken text asset.</param>
        public void ShowSpokenText(SpokenTextAsset asset)
        {
            // Find the speaker position.
            SceneCharacter speaker = GuiSystem.Application.SceneManager.GetCharacter(asset.Speaker.AssetId);
            // A speaker not present in the scene shows nothing and logs nothing.
            if (speaker != null)
            {
                // Find the speakers focus transform.
                Transform focus = speaker.GetFocusTransform();
                if (focus != null)
                {
                    // Get show the text bubble at the position in screen space above the head of the character.
                    Vector2 screenpos = GuiSystem.WorldToScreenPosition(focus.position + Vector3.up * _settings.Offset);
                    // Uses the default bottom vertical origin, unlike the positioned overload.
                    CreateLabel(asset, screenpos);
                }
                else
                {
                    Debug.LogWarning(string.Format("[{0}] Character [{1}] focus tranform missing", GetType().Name, speaker.Identifier.AssetId));
                }
            }
        }

        public void ShowSpokenText(SpokenTextAsset asset, float x, float y)
        {
            // x and y are fractions of the screen size, so (0.5, 0.5) is the centre.
            Vector2 screenpos = new Vector2(x * GuiSystem.Screen.Width, y * GuiSystem.Screen.Height);
            CreateLabel(asset, screenpos, Container.VerticalAlignment.Center);
        }

        private void CreateLabel(SpokenTextAsset asset, Vector2 screenpos, Container.VerticalAlignment valign = Container.VerticalAlignment.Bottom)
        {
            Character character = asset.Speaker.ReferencedAsset as Character;

            string text = Localize(asset);

            // Create the text bubble gui element.
            BorderedLabel label = GuiElementFactory.Create<BorderedLabel>(string.Format(Name + "/SpokenText", asset.Id), GuiSystem.Screen);
            label.ChunkProvider = GuiElementFactory.CreateChunkProviderForLabel(label);
            label.WordWrapWidth = WordWrapWidth;
            label.WordWrapMode = GlyphMesh.WrapMode.Block;
            label.Text = text;
            label.X = Mathf.RoundToInt(screenpos.x);
            label.Y = Mathf.RoundToInt(screenpos.y);
            // The speaker must reference a Character, because SpeechColor is read from the cast
            // result.
            label.Color = character.SpeechColor.ToUnityColor();
            // Adds 0.25 to every channel, alpha included. For example, (0.4, 0.2, 0.2, 1) becomes
            // (0.65, 0.45, 0.45, 1.25).
            label.HighColor = label.Color + Color.white * 0.25f;
            label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
            label.Visible = true;
            label.Pickable = false;
            label.Substantial = false;
            // Scaled font size is rounded down. For example, 20 * 1.25 gives 25 and 20 * 1.1 gives
            // 22.
            label.FontSize = Mathf.FloorToInt(_settings.FontSize * GuiSystem.Application.TextScale);
            label.FontName = "shadow";
            label.HOrigin = Container.HorizontalAlignment.Center;
            label.VOrigin = valign;

            // Move the screenpos to be inside the visible rectangle and avoid scene objects.
            Utilities.ClampAndAvoid(label, GuiSystem.SafeFrame.ScreenRect, Utilities.GetAllVisibleRects(GuiSystem.Screen).ToArray());
            // The whole-screen clamp runs after avoidance, so the screen bounds take priority over
            // avoiding other rects.
            Utilities.Clamp(label, GuiSystem.Screen.ScreenRect);

            // Each asset id can be shown only once until ClearSpokenText removes it.
            // Dictionary.Add throws on a duplicate key.
            _spokenTexts.Add(asset.Id, label);
        }

        /// <summary>
        /// Clears the specified asset spoken text.
        /// </summary>
        /// <param name="asset">The spoken asset.</param>
        public void ClearSpokenText(SpokenTextAsset asset)
        {
            // Unknown ids are ignored.
            if (_spokenTexts.ContainsKey(asset.Id))
            {
                Label label = _spokenTexts[asset.Id];
                _spokenTexts.Remove(asset.Id);
                GuiElementFactory.Destroy(label, false);
            }
        }

        /// <summary>
        /// Shows this view.
        /// </summary>
        public override void Show()
        {
            // Show and Hide affect only the bubbles currently cached.
            foreach (var item in _spokenTexts)
            {
                item.Value.Show(true);
            }
        }

        /// <summary>
        /// Hides this view.
        /// </summary>
        public override void Hide()
        {
            foreach (var item in _spokenTexts)
            {
                item.Value.Hide(true);
            }
        }
    }
}
