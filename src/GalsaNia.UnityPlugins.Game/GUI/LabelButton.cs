using GalsaNia.UnityPlugins.Game.GUI.Interaction;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	/// <summary>
	/// A GuiLabel which implements a button behaviour. The label changes color depending on
	/// the hover state.
	/// </summary>
	public class LabelButton : Label, IInteractable, IPickable, ISelectable
	{
		/// <summary>
		/// Different states the label can be in.
		/// </summary>
		public enum State {Default = 0, Hover, Selected, Disabled}

		/** Color array of each state. */
		private UnityEngine.Color[] _colors = new UnityEngine.Color[4];
		/** Current state. */
		private State _state = State.Default;
		/** Tool tip. */
		private string _toolTip = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public LabelButton(string name)
			: base(name)
		{

		}

		/// <summary>
		/// Gets or sets the colors.
		/// </summary>
		public UnityEngine.Color[] Colors
		{
			get {return _colors;}
			set {
                // This compares references, so editing the array in place does not reapply colors.
                if (_colors != value)
                {
                    _colors = value;
                    // Reapplies the current state's color from the new array.
                    ChangeState(_state);
                    UpdateProperties();
                }
            }
		}

		internal State CurrentState
		{
			get { return _state; }
		}

		/// <summary>
		/// Gets or sets the tool tip.
		/// </summary>
		public string ToolTip
		{
			get {return _toolTip;}
			set 
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                    UpdateProperties();
                }
            }
		}

		internal override void MouseEnter()
		{
			base.MouseEnter();

			// Hover is entered only from Default, so Selected and Disabled are never overwritten
			// by the mouse.
			if(_state == State.Default)
				ChangeState(State.Hover);
		}

		internal override void MouseLeave()
		{
			base.MouseLeave();

			// Leaving returns to Default only from Hover.
			if(_state == State.Hover)
				ChangeState(State.Default);
		}

		/// <summary>
		/// Call to set the button in the selected state.
		/// </summary>
		public virtual void Select()
		{
			// Select applies from any state, including Disabled.
			ChangeState(State.Selected);
		}

		/// <summary>
		/// Call to unselect the button which puts it in the default state if selected.
		/// </summary>
		public virtual void Unselect()
		{
			if(_state == State.Selected)
				ChangeState(State.Default);
		}

		/// <summary>
		/// Call to enable a disabled button.
		/// </summary>
		public virtual void Enable()
		{
			// Enable sets Default from any state, including Selected.
			ChangeState(State.Default);
		}

		/// <summary>
		/// Call to disable a button.
		/// </summary>
		public virtual void Disable()
		{
			ChangeState(State.Disabled);
		}

		/// <summary>
		/// Override this to do pre- and post-operations depending on the button state.
		/// </summary>
		protected virtual void ChangeState(State newState)
		{
			_state = newState;

			// The enum value indexes _colors in the order Default, Hover, Selected, Disabled. A
			// missing entry, or one equal to new Color() (all zeros), leaves the current color in
			// place.
			int index = (int)newState;
			// Change color according to state
			if(index < _colors.Length && _colors[index] != new UnityEngine.Color())
			{
				Color = _colors[index];
                HighColor = Color;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this button is pickable.
		/// </summary>
		/// <returns><c>true</c> if this instance is pickable; otherwise, <c>false</c>.</returns>
		public bool IsPickable()
		{
			// Only Default is pickable, so Hover, Selected and Disabled buttons are not.
			return _state == State.Default;
		}

		/// <summary>
		/// Gets a value indicating whether this button is clickable.
		/// </summary>
		/// <returns><c>true</c> if this instance is clickable; otherwise, <c>false</c>.</returns>
		public bool IsClickable()
		{
			// Every state except Disabled is clickable.
			return _state != State.Disabled;
		}
	}
}
