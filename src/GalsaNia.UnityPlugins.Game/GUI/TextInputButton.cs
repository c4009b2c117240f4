using System;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    /// <summary>
    /// This button is capable of receiving text input.
    /// </summary>
    public class TextInputButton : LabelButton
    {
        /// <summary>
        /// While the cursor is visible, it is stored in Text as a trailing '|'. Every edit strips
        /// it first and appends it again afterwards.
        /// </summary>
        private bool _editable = false;
        private bool _editMode = false;
        /// <summary>
        /// A value below zero means no limit.
        /// </summary>
        protected int _maxChars = -1;

        #region Cursor Blinking

        protected float _blinkTimer = 0;
        private float _blinkFrequency = 2;

        #endregion

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="name">unique identifier</param>
        public TextInputButton(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets or sets whether edit mode can be activated or deactivated.
        /// </summary>
        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; }
        }

        /// <summary>
        /// Activates or deactivates input capturing.
        /// This also manipulates the text to add and remove a cursor.
        /// </summary>
        /// <value>
        /// <c>true</c> if edit mode; otherwise, <c>false</c>.
        /// </value>
        public virtual bool EditMode
        {
            get { return _editMode; }
            set
            {
                // The cursor is removed before the mode switch and added back after it, so Text
                // never keeps a stale '|'.
                if (value != _editMode && _editable)
                {
                    if (CursorVisible)
                        Backspace();

                    _editMode = value;
                    // Resetting the timer makes the cursor show at once when editing starts.
                    _blinkTimer = 0;

                    if (CursorVisible)
                        Append('|');
                }
            }
        }

        /// <summary>
        /// Gets whether the cursor is visible right now (for blinking animation)
        /// </summary>
        protected bool CursorVisible
        {
            // With frequency 2 a blink cycle lasts 0.5 s. For example, timer 0.1 gives phase 0.2,
            // which is visible, and timer 0.3 gives phase 0.6, which is hidden.
            get { return _editMode && (_blinkTimer * _blinkFrequency) % 1 < .5f; }
        }

        /// <summary>
        /// Sets a hard limit on the character count. If <c>-1</c> or a number below zero, no limit will be enforced.
        /// </summary>
        public int MaxChars
        {
            set
            {
                if (_maxChars != value)
                    _maxChars = value;
            }
        }

        /// <summary>
        /// Update the text input and the cursor blinking animation.
        /// Call this method to ensure correct text capture functionality.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (EditMode)
            {
                bool startCursorVisible = CursorVisible;

                _blinkTimer += deltaTime;

                bool nowCursorVisible = CursorVisible;

                // Text is rewritten only when the blink state flips or keys were typed.
                if (startCursorVisible != nowCursorVisible || !String.IsNullOrEmpty(Input.inputString))
                {
                    // Strip the cursor first, so that a typed backspace removes real text.
                    if (startCursorVisible)
                        Backspace();

                    foreach (char c in Input.inputString)
                    {
                        if (c == 8) // Backspace
                            Backspace();
                        else if (c == '\n' || c == '\r') // Enter/Return
                        {
                            // Sets the field directly and returns before the cursor is appended
                            // again. Any characters after Enter in this frame are dropped.
                            _editMode = false;
                            return;
                        }
                        else
                        {
                            if (_maxChars < 0 || Text.Length <= _maxChars)
                                Append(c);
                        }
                    }

                    if (nowCursorVisible)
                        Append('|');
                }
            }
        }

        /// <summary>
        /// Disable edit mode (caret) when leaving the selected state
        /// </summary>
        /// <param name="newState"></param>
        protected override void ChangeState(State newState)
        {
            base.ChangeState(newState);

            // The setter only acts when Editable is true.
            if (CurrentState != State.Selected)
                EditMode = false;
        }

        internal override bool Click()
        {
            // The state is read before base.Click, so the click that selects the button does not
            // start editing; a later click does.
            bool wasSelected = CurrentState == State.Selected;
            if (wasSelected)
                EditMode = true;

            return base.Click();
        }
        private void Append(char c)
        {
            Text += c;
        }

        private void Backspace()
        {
            if (Text.Length > 0)
                Text = Text.Substring(0, (Text.Length - 1));
        }
    }
}
