/*
 * A gui sprite whose texture follows a four-value hover/selection state. Mouse enter and leave
 * toggle the hover half of the state, and a click while hovered toggles selection. Each state
 * change looks up a texture by state name in the shared PickingStonesSettings; assigning
 * SharedSettings also applies the current texture and the marble size. When a board context is
 * attached, that context decides pickability instead of the base sprite.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.Minigames.PickingStones;
using GalsaNia.UnityPlugins.Game.Image;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class GuiMarble : GuiSprite 
	{
		public int Row = 0;

		public enum State { Default, DefaultHover, Selected, SelectedHover }

		#region Settings & Context
		
		private PickingStonesSettings _sharedSettings;
		private State _state = State.Default;

		public INimBoardContext BoardContext;

		public GuiMarble(string name)
			:base(name)
		{
		}

		public bool IsSelected()
		{
			// Hidden marbles never count as selected, whichever state they hold.
			return Visible && (_state == State.Selected || _state == State.SelectedHover);
		}

		public State CurrentState
		{
			get { return _state; }
			set
			{
				_state = value;
				UpdateViewAfterStateChange();
			}
		}

		/// <summary>
		/// Before SharedSettings is assigned, the state is stored without any visual change;
		/// assigning the settings later applies it.
		/// </summary>
		private void UpdateViewAfterStateChange()
		{
			if (SharedSettings != null)
			{
				UpdateStateVisualization();
			}
		}

		public PickingStonesSettings SharedSettings
		{
			get { return _sharedSettings; }
			set
			{
				_sharedSettings = value;
				UpdateSharedSettings();
			}
		}

		public void UpdateSharedSettings()
		{
			if (SharedSettings != null)
			{
				UpdateStateVisualization();
				
				Width = SharedSettings.MarbleWidth;
				Height = SharedSettings.MarbleHeight;
			}
		}

		/// <summary>
		/// Picks the entry whose Name equals the enum name, e.g. State.SelectedHover matches
		/// "SelectedHover". On duplicates the first wins, and with no match the current texture
		/// stays.
		/// </summary>
		private void UpdateStateVisualization()
		{
            string stateName = _state.ToString();

            PickingStonesSettings.MarbleState state =
                    SharedSettings.StateTextures
                        .Where(e => e.Name == stateName)
                        .FirstOrDefault();

			if (state != null)
				TextureAtlas = state.Texture;
		}
		#endregion

		#region IToolTipItem implementation
		/// <summary>
		/// Always empty; assignments are discarded.
		/// </summary>
		public string ToolTip
		{
			get
			{
                return "";
			}
			set{ }
		}
		#endregion

		#region Mouse Interaction
		internal override void MouseEnter ()
		{
			base.MouseEnter ();

			if (CurrentState == State.Selected)
				CurrentState = State.SelectedHover;
			else if (CurrentState == State.Default)
				CurrentState = State.DefaultHover;
		}

		internal override void MouseLeave ()
		{
			base.MouseLeave ();

			if (CurrentState == State.SelectedHover)
				CurrentState = State.Selected;
			else if (CurrentState == State.DefaultHover)
				CurrentState =  State.Default;
		}

		/// <summary>
		/// Selection only toggles while hovered: SelectedHover becomes DefaultHover and back. A
		/// click in Default or Selected changes nothing, yet the click is still reported as
		/// handled.
		/// </summary>
		internal override bool Click ()
		{
			base.Click ();

			if (CurrentState == State.SelectedHover)
				CurrentState = State.DefaultHover;
			else if (CurrentState == State.DefaultHover)
				CurrentState = State.SelectedHover;

			return true;
		}

		public override bool Pickable
		{
			get
			{
				if (BoardContext != null)
					return BoardContext.IsPickable(this);
				else
					return base.Pickable;
			}
			// While a board context exists, assignments are ignored because the getter asks the
			// context instead.
			set 
			{
				if (BoardContext==null)
					base.Pickable = value;
			}
		}
		#endregion
	}
}
