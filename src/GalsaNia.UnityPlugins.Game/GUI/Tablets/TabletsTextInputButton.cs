/*
 * A text input button that edits through the platform touch-screen keyboard instead of keystrokes.
 * Entering edit mode saves the current text and opens the keyboard. Each Update then copies the
 * keyboard text into Text and appends a '|' cursor while the blink phase shows it. Editing ends
 * when the keyboard reports done or cancel, and cancel restores the saved text.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Tablets
{
    /// <summary>
    /// This button is capable of receiving text input and uses the native Android / iOS input mechanism.
    /// </summary>
    public class TabletsTextInputButton : TextInputButton
    {
        /// <summary>
        /// The text as it was before editing began, restored if the keyboard is cancelled.
        /// </summary>
        private string _lastText;
        private bool _editMode;
        TouchScreenKeyboard keyboard = null;

        public TabletsTextInputButton(string name)
            : base(name)
        {
        }

        public override bool EditMode
        {
            get { return _editMode; }
            set
            {
                if (value != _editMode && Editable)
                {
                    _editMode = value;
                    // Restarts the blink cycle, so the cursor phase begins fresh with each edit.
                    _blinkTimer = 0;

                    if (_editMode)
                    {
                        _lastText = Text;
                        keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false);
                    }
                    else
                    {
                        // Strips trailing cursor marks, so the final text holds no '|' at its end.
                        Text = Text.TrimEnd(new[] { '|' });
                        keyboard = null;
                    }
                }
            }
        }

        public override void Update(float deltaTime)
        {
            if (EditMode)
            {
                _blinkTimer += deltaTime;

                if (keyboard != null)
                {
                    // On cancel, edit mode ends without going through the setter and the saved
                    // text comes back.
                    if (keyboard.wasCanceled)
                    {
                        _editMode = false;
                        Text = _lastText.TrimEnd(new[] { '|' });
                        return;
                    }

                    // Keeps at most _maxChars + 1 characters, which matches the base class's
                    // append rule; for example, _maxChars 5 allows 6 characters.
                    if(_maxChars >= 0)
                        keyboard.text = keyboard.text.Substring(0, Mathf.Min(keyboard.text.Length, _maxChars + 1));

                    Text = keyboard.text;
                    // The cursor is added to Text only and never to keyboard.text, so it does not
                    // enter the user's input.
                    if (CursorVisible)
                        Text += "|";

                    if (keyboard.done)
                    {
                        Text = Text.TrimEnd(new[] { '|' });
                        _editMode = false;
                    }
                }
            }
        }
    }
}
