/*
 * Keyboard-driven debug menu: options are added as plain headers or selectable entries, Update
 * moves the highlight with the arrow or keypad keys and runs the highlighted entry on Enter, and
 * PrintContent draws every entry with the highlighted one coloured.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.DebugView;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class OptionsCollection
    {
        int _currentIndex;
        List<DebugOption> _options;

        public OptionsCollection()
        {
            _currentIndex = 0;
            _options = new List<DebugOption>();
        }

        public void AddHeader(string text)
        {
            _options.Add(new DebugOption(text));
        }

        public void AddOption(string text, Action action)
        {
            _options.Add(new SelectableDebugOption(text, action));            
        }

        public void Update()
        {
            // Wraps around: with three options, down from index 2 goes to 0 and up from 0 gives
            // (0+3-1)%3 = 2; with no options the modulo divides by zero.
            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Keypad2))
                _currentIndex = (_currentIndex + 1) % _options.Count;
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.Keypad8))
                _currentIndex = (_currentIndex + _options.Count - 1) % _options.Count;
            if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Keypad0))
                _options[_currentIndex].Activate();
        }

        public void PrintContent()
        {
            GUILayout.BeginVertical();
            for (int i = 0; i < _options.Count; i++)
                _options[i].Print(_currentIndex == i);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Clearing also resets the highlight to the first entry so it stays in range.
        /// </summary>
        internal void Clear()
        {
            _options.Clear();
            _currentIndex = 0;
        }
    }

    public class DebugOption
    {
        protected string _text;

        public DebugOption(string text)
        {
            _text = text;
        }

        public virtual void Print(bool selected)
        {
            if (selected)
                SetBackgroundColor(Color.green);
            GUILayout.Label(_text);
            if (selected)
                RestoreBackgroundColor();
        }

        /// <summary>
        /// Headers can be highlighted but do nothing when activated.
        /// </summary>
        public virtual void Activate() { }

        /// <summary>
        /// Saves and changes GUI.contentColor, which tints text and icons rather than the
        /// background.
        /// </summary>
        protected void SetBackgroundColor(Color color) {
            previousColor = UnityEngine.GUI.contentColor;
            UnityEngine.GUI.contentColor = color;
        }

        protected void RestoreBackgroundColor() {
            // Restores only after a matching set, then clears the saved value so a second call
            // changes nothing.
            if (previousColor != null) {
                UnityEngine.GUI.contentColor = previousColor.Value;
                previousColor = null;
            }
        }

        private Color? previousColor = null;
    }

    public class SelectableDebugOption : DebugOption
    {
        protected Action _action;

        public SelectableDebugOption(string text, Action action)
            : base(text)
        {
            _action = action;

        }

        public override void Print(bool selected)
        {
            if (selected)
                SetBackgroundColor(Color.yellow);
            // Both clicking the button and pressing Enter while highlighted run the same action.
            if (GUILayout.Button(_text))
                _action();
            if (selected)
                RestoreBackgroundColor();

        }

        public override void Activate()
        {
            _action();
        }
    }
}
