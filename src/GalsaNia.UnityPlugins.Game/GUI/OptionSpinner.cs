/*
 * Cycling selector widget that holds options, each with a localization key, a fallback text and a
 * typed value, and shows the selected one on a centered child label. Selection by value, by index
 * or by stepping wraps around; an out-of-range index is ignored, and nothing is selected until the
 * first valid call. Optional previous and next buttons sit one ZDepth step below the spinner, and
 * while neither is set the spinner itself takes clicks and passes hover to its label. Appearance
 * setters forward to the label and call UpdateProperties only when the value actually changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    // A drawable that allows users to pick from a set of options
    public class OptionSpinner<T> : Drawable, GalsaNia.UnityPlugins.Game.GUI.Interaction.IInteractable, GalsaNia.UnityPlugins.Game.GUI.Interaction.IPickable, GalsaNia.UnityPlugins.Game.GUI.Interaction.ISelectable, ILocalizable
    {
        // Button references
        private Button _prev = null;
        private Button _next = null;
        private LabelButton _label = null;

        // Data
        private int _option = -1;
        private List< Option > _options = new List< Option >();

        // behaviour
        private string _toolTip = null;

        // Construction & Call
        public OptionSpinner(string name): base(name) { 
            _label = new LabelButton(name + "/Label");

			_label.Parent = this;
			_label.Pickable = false;
			Utilities.Align.CenterCenter(_label);
			// Height is copied once from the label as it stands after construction.
			Height = _label.Height;
        }

        public void AddOption(Option option) {
            _options.Add(option);
        }

        // Choose an option using the value as selection
        public void SelectOption(T value) {

            // FindIndex gives -1 when no option matches, which the index overload ignores; with
            // duplicate values the first match wins. A null stored Value makes Equals throw.
            SelectOption(_options.FindIndex((option)=>{ return option.Value.Equals(value); }));
        }

        // Choose an option using the index as selection
        public void SelectOption(int index) {
            // A LocaKey takes precedence over Text; the key is cleared first so no key from an
            // earlier option remains on the label.
            if (index > -1 && index < _options.Count) {  
				if ( _options[index].LocaKey != null ) _label.LocaKey = _options[index].LocaKey;
				else
				{
					_label.LocaKey = null;
					_label.Text = _options[index].Text;
				}
                _option = index;
            }
        }

        // Choose the next option
        public void SelectNextOption() {
            // From no selection (-1) this picks index 0, and with 3 options index 2 wraps to 0. An
            // empty list makes the modulo divide by zero.
            SelectOption((_option + 1) % _options.Count);
        }

        // Choose the previous option
        public void SelectPrevOption() {
            // Index 0 or no selection wraps to the last option, so with 3 options 0 becomes 2. An
            // empty list yields -1, which is ignored.
            SelectOption(( (_option > 0 ? _option : _options.Count)  - 1));
        }

        /// <summary>
        /// A replaced button is detached by clearing its Parent; the new one only gets its ZDepth
        /// here.
        /// </summary>
        public void SetPrevButton(Button button) {
            if (_prev != null) _prev.Parent = null;
            _prev = button;
            if (_prev != null) _prev.ZDepth = ZDepth - 1;
        }

        public void SetNextButton(Button button) {
            if (_next != null) _next.Parent = null;
            _next = button;
            if (_next != null) _next.ZDepth = ZDepth - 1;
        }

        // Properties

        public Button Next {
            get { return _next; }
        }

        public Button Previous {
            get { return _prev; }
        }

        public string ToolTip {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public bool IsPickable() {
            return true;
        }
        
        /// <summary>
        /// The spinner takes clicks itself only when neither arrow button is set.
        /// </summary>
        public bool IsClickable() {
            return _prev == null && _next == null;
        }

        public override Color Color {
            set {
                if (_label.Color != value) {
                    _label.Color = value;
                    UpdateProperties();
                }
            }
            get { return _label.Color; }
        }

        /// <summary>
        /// Keeps the label at the spinner's depth and both buttons one below whenever the depth
        /// changes.
        /// </summary>
        public override int ZDepth {
            set {
                if (ZDepth != value) {
                    base.ZDepth = value;
                    _label.ZDepth = value;
                    if (_prev != null) _prev.ZDepth = value - 1;
                    if (_next != null) _next.ZDepth = value - 1;
                    UpdateProperties();
                }
            }
        }

        internal override void MouseEnter() {
            base.MouseEnter();
            // mouseEnter on child items? Only when child items are null
            if (_prev == null && _next == null) _label.MouseEnter();
        }

        internal override void MouseLeave() {
            base.MouseLeave();
            // mouseLeave on child items? Only when child items are null
            if (_prev == null && _next == null) _label.MouseLeave();
        }

        // label property
        public Label Label {
            get { return _label; }
        }

        protected override void DestroyResouces(ApplicationComponents.ResourceManager resources) {
            _label.Destroy(resources);
            if (_prev != null) _prev.Destroy(resources);
            if (_next != null) _next.Destroy(resources);
            
            base.DestroyResouces(resources);
        }

        public int FontSize {
            get { return _label.FontSize; }
            set {
                if (_label.FontSize != value) {
                    _label.FontSize = value;
                    UpdateProperties();
                }
            }
        }

        public Color[] Colors {
            get { return _label.Colors; }
            set {
                // Compares array references, so changing the existing array in place never passes
                // through this setter.
                if (_label.Colors != value) {
                    _label.Colors = value;
                    UpdateProperties();
                }
            }
        }

        public string FontName {
            get { return _label.FontName; }
            set {
                if (_label.FontName != value) {
                    _label.FontName = value;
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// Returns default(T), null for reference types and zero for numbers, when nothing is
        /// selected.
        /// </summary>
        public T GetOptionValue() {
           
            if (_option > -1 && _option < _options.Count) return _options[_option].Value;
 
            return default(T);
        }
        
        public void Localize() {
            _label.Localize();
        }

        public override int Width {
            get { return base.Width; }
        }
        
        // nested classes
        public class Option {
            public Option(string locakey, string name, T value) {
                LocaKey = locakey;
                Text = name;
                Value = value;
            }


			public string LocaKey {
				get;
				private set;
			}

			public string Text {
				get;
				private set;
			}

			public T Value {
				get;
				private set;
			}
        }
    }
}
