/*
 * Shows one bordered label with the text for whatever the pointer is over. That is the localized
 * mouse-over text of the hovered item, which depends on the item in hand, or, when no item is
 * hovered, the GUI system's tooltip if something in the GUI is picked. The view follows the
 * current game context's hand item, hovered item and sequence-player blocking events. The first
 * two refresh the text, and the third hides or shows the label. On each refresh the font size is
 * recomputed from the label's initial size and the application's text scale.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class MouseOverTextView : AbstractScreenView
    {
        /// <summary>
        /// Only a null value hides the label; an empty string leaves it visible.
        /// </summary>
        public string MouseOverText 
        { 
            set
            {
                _mouseOverTextLabel.Text = value;
                _mouseOverTextLabel.Visible = value != null;
            }
        }

        /// <summary>
        /// The unscaled size is captured at creation, so repeated scaling does not compound.
        /// </summary>
        int _normalFontSize;
        GameContext _context = null;
        string _mouseOverText = "";
        BorderedLabel _mouseOverTextLabel = null;
        
        public MouseOverTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory, guiSystem)
        {

        }

        public override void Init() 
        {
            InitMouseOverLabel();
        }

        private void InitMouseOverLabel()
        {
            _mouseOverTextLabel = GuiElementFactory.CreatePropertyBound<BorderedLabel>(Name+"/MouseOverText", GuiSystem.SafeFrame);
            _mouseOverTextLabel.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 2;
            _mouseOverTextLabel.FontName = "shadow";
            _mouseOverTextLabel.UpdatePropertiesOnChange = false;
            _normalFontSize = _mouseOverTextLabel.FontSize;
            _mouseOverTextLabel.FontSize = Mathf.FloorToInt(_normalFontSize * GuiSystem.Application.TextScale);
        }

        /// <summary>
        /// Moves the subscriptions from the old context to the new one. UpdateMouseOverText does
        /// nothing until a context has been stored.
        /// </summary>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            if (oldContext != null)
            {
                oldContext.HandItemChanged -= OnHandItemChanged;
                oldContext.MouseOverItemChanged -= OnMouseOverItemChanged;
                oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
            }
            if (newContext != null)
            {
                newContext.HandItemChanged += OnHandItemChanged;
                newContext.MouseOverItemChanged += OnMouseOverItemChanged;
                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
            }

            _context = newContext;
        }

        void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            UpdateMouseOverText();
        }

        void OnMouseOverItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            UpdateMouseOverText();
        }

        public void UpdateMouseOverText()
        {
            if (_context != null)
            {
                _mouseOverText = "";

                ItemAsset mouseOverItem = _context.MouseOverItem;
                ItemAsset handItem = _context.HandItem;

                // A hovered item takes precedence over a GUI tooltip. A hovered item with no text
                // for the current hand item leaves the text empty, which hides the label.
                if (mouseOverItem != null)
                {
                    GalsaNia.Game.Core.Assets.TextAsset text = mouseOverItem.GetCurrentMouseOverText(handItem);
                    if (text != null)
                        _mouseOverText = Localize(text);
                }
                else if(GuiSystem.HasPicks())
                    _mouseOverText = GuiSystem.GetToolTip();

				MouseOverText = _mouseOverText;
                _mouseOverTextLabel.FontSize = Mathf.FloorToInt(_normalFontSize * GuiSystem.Application.TextScale);

                if (_mouseOverText != "")
                {
                    if (!_context.SequencePlayer.IsBlocking)
                        Show();
                }
                else
                    Hide();
            }
        }

        /// <summary>
        /// Hide and Show only toggle the label's visibility.
        /// </summary>
        public override void Hide()
        {
            _mouseOverTextLabel.Visible = false;
        }

        public override void Show()
        {
            _mouseOverTextLabel.Visible = true;
        }

        /// <summary>
        /// Unblocking shows the label whatever its current text.
        /// </summary>
        void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            if (e.Blocking)
                Hide();
            else
                Show();
        }
    }
}
