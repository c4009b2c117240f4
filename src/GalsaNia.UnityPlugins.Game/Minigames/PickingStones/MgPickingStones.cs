/*
 * Runs a Nim minigame in which the player and an AI take marbles from rows. StartMinigame blocks
 * other interaction and reads a boolean task property to decide who begins. It then builds a
 * four-row NimGame, the background, the buttons and one GUI marble per counter. NimGame decides
 * the moves. On the AI's turn, Update selects surplus marbles one at a time until the board
 * matches the game, then calls EndTurn. The player selects within one row and confirms with the
 * ready button. Taking the last marble loses, and the outcome or a quit goes out through
 * SendEvent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.Game.Core;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{

[Minigame("minigames_nim")]
public class MgPickingStones : AbstractMinigame, INimBoardContext
{
	/// <summary>
	/// Seconds between the AI's marble selections.
	/// </summary>
	private const float AI_SELECT_DELAY = 0.2f;
	/// <summary>
	/// Seconds before the win or lose event is sent.
	/// </summary>
	private const float GAME_OVER_DELAY = 1f;
	/// <summary>
	/// Seconds of pause before the AI starts selecting.
	/// </summary>
	private const float AI_THINK_DURATION = 0.6f;
	#region gui resources
	private GuiSprite _background = null;

	#endregion

	private NimGame _game = null;
	private List<List<GuiMarble>> _marbleRows = null;

	private PickingStonesSettings _settings = null;

	private Button _cancelBtn = null;
	private Button _readyBtn = null;

	/// <summary>
	/// Counts down by frame time, and while it is above zero Update does nothing else.
	/// </summary>
	private float _delayTime = 0.0f;

	private enum State
	{
		/// <summary>
		/// AiWin means the player emptied the board and lost, and PlayerWin means the AI did.
		/// </summary>
		Unknown = 0, AiTurn, PlayerTurn, AiWin, PlayerWin, Stopped
	}
	private State _state = State.Unknown;
	/// <summary>
	/// While set, Update returns at once.
	/// </summary>
	private bool _pause = false;

    public MgPickingStones(MinigameManager manager) : base(manager) {
	    
    }
    public override void StartMinigame()
	{
		Application.GameControl.BlockInteraction(BlockOperations.Minigame);
		Task minigameAsset = PoolManager.Instance.GetPool<TaskPool>().
            GetTypedAssetById("tasks_mg_nim");
		
		// The property is unboxed to bool, and the AI starts when it is false.
		bool starts_ai = !(bool)(minigameAsset.GetLogic().GetProperty("nate_start"));

		_settings = Application.ResourceManager.
				GetResource<PickingStonesSettings>("GUI/Minigames/PickingStones/Settings");
		_game = new NimGame();
		_game.NewGame(4);
		_background = Application.GuiElementFactory.
			CreatePropertyBound<GuiSprite>("Minigames/PickingStones/Background", 
            Application.GuiSystem.Screen);
		_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) + 25;
		_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
		_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
		_background.Visible = false;
		_background.Pickable = false;
		_background.Substantial = false;
		_background.OnEffectDone += OnBackgroundFXDoneHandler;
		_background.Show( false );
	    _cancelBtn = Application.GuiElementFactory.
            CreatePropertyBound<Button>("Minigames/PickingStones/CancelBtn", _background);
		_cancelBtn.OnClicked += OnCancelClickedHandler;
		_readyBtn = Application.GuiElementFactory.
            CreatePropertyBound<Button>("Minigames/PickingStones/ReadyBtn", _background);
		_readyBtn.OnClicked += OnReadyClickedHandler;
		
		// Marbles are placed before the AI's opening move, so the board starts full and Update
		// then shows what the AI took.
		PlaceMarbles();
		if (starts_ai) {
			_game.PlayAiTurn();
			_state = State.AiTurn;
		} else {
			_state = State.PlayerTurn;
			
			if (Application.InputManager.IsController()) {
				Application.GuiSystem.ControllerPicking 
                    = GuiSystem.ControllerPickingMode.BestFit;
			}
		}
	}
	public override void StopMinigame()
	{
		base.StopMinigame();
		Application.GameControl.UnblockInteraction(BlockOperations.Minigame);
		if(Application.InputManager.IsController()) {
			Application.GuiSystem.ControllerPicking 
                = GuiSystem.ControllerPickingMode.Orthogonal;
			Application.GuiSystem.ClearPicking();
		}
		// Setting this before Hide lets the fade-out's done handler destroy the background.
		_state = State.Stopped;
		_background.Hide( false );
	}

	public override void Pause()
	{
		base.Pause();
		_pause = true;
		// Pause hides without entering Stopped, so the background survives for Resume.
		_background.Hide( false );
	}

	public override void Resume()
	{
		_pause = false;
 		_background.Show( false );
		base.Resume();
	}

	private void EnsureFirstPickable() {
		if (Application.GameControl.MayInteract(BlockOperations.Minigame) && !Application.GuiSystem.HasPicks()) {
			// Returns the first visible marble in row order, or null when none remain.
			GuiMarble pickable = _marbleRows.SelectMany(list => list).Where(marble => marble.Visible).FirstOrDefault();
			Application.GuiSystem.ClearPicking();
			Application.GuiSystem.PickDrawable(pickable);
		}
	}
	private void PlaceMarbles() {
		_marbleRows = new List<List<GuiMarble>>();
		for (int iRow = 0; iRow < _game.RowCount; ++iRow) {
			List<GuiMarble> row = new List<GuiMarble>();
			_marbleRows.Add(row);
			for (int iMarble = 0; iMarble < _game.GetRow(iRow); ++iMarble) {
				GuiMarble marble = SpawnMarble(iRow, iMarble);
				// Marbles with no bound position fall back to a 120-unit grid, so row 2, marble 3
				// sits at X 360, Y 240.
				if (marble.X == 0 && marble.Y == 0) {
					marble.X = iMarble * 120;
					marble.Y = iRow * 120;
				}
				row.Add(marble);
			}
		}
	}
	private void OnBackgroundFXDoneHandler(object sender, System.EventArgs args) {
		// Only a fade finishing after the game stopped destroys the background.
		if (sender == _background && _state == State.Stopped) {
			Application.GuiElementFactory.Destroy(_background, false);
		}
	}
	private void OnReadyClickedHandler(object sender, System.EventArgs args) {
		EndTurn();
	}
	private void EndTurn()
	{
		// The query is lazy, so Any, foreach, First and Count each scan the marbles again.
		IEnumerable<GuiMarble> selection = _marbleRows.SelectMany(list => list).Where(marble => marble.IsSelected());
		// With nothing selected, or outside a turn, the ready button does nothing.
		if (selection.Any() && (_state == State.AiTurn || _state == State.PlayerTurn)) {
			foreach (GuiMarble marble in selection)
				marble.Hide( false );
			if (_state == State.PlayerTurn) {
                // IsPickable keeps the player's selection in one row, so the first marble's row
                // and the count describe the whole move.
                _game.Take(selection.First().Row, selection.Count());
                _game.EndTurn();
				// Emptying the board on the player's own move loses the game.
				if (_game.IsEmpty()) {
					_state = State.AiWin;
					_delayTime = GAME_OVER_DELAY;
                    UnityEngine.Debug.Log("YOU LOSE!");
				} else {
					// The AI's move is decided now, and Update shows it once AI_THINK_DURATION
					// runs out.
					_game.PlayAiTurn();
					_state = State.AiTurn;
					_delayTime = AI_THINK_DURATION;
				}
			} else {
				// This branch runs when the AI's shown move has emptied the board.
				if (_game.IsEmpty()) {
					_state = State.PlayerWin;
					_delayTime = GAME_OVER_DELAY;
                    UnityEngine.Debug.Log("YOU WIN!");
				} else {
					_state = State.PlayerTurn;
				}
			}
		}
	}

	public override void Update()
	{
		if (_pause)
			return;
		if ( this._delayTime > 0.0f ) {
			_delayTime -= UnityEngine.Time.deltaTime;
        }
		else {
			if (Application.InputManager.IsController())
				EnsureFirstPickable();
			
			if (_state == State.AiTurn) {
				for (int iRow = 0; iRow < _game.RowCount; ++iRow) {
					List<GuiMarble> row = _marbleRows[iRow];
					IEnumerable<GuiMarble> notSelectedMarbles = row.Where(marble => marble.Visible && !marble.IsSelected());
					// More unselected marbles than the row now holds means the AI took some. With
					// 5 shown and 3 left, two passes each select one marble, AI_SELECT_DELAY
					// apart.
					if (notSelectedMarbles.Count() > _game.GetRow(iRow)) {
						notSelectedMarbles.First().CurrentState = GuiMarble.State.Selected;
						_delayTime = AI_SELECT_DELAY;
						return;
					}
				}
				// Every row now matches the game, so the AI's selection is hidden through EndTurn.
				EndTurn();
			} else if (_state == State.PlayerWin || _state == State.AiWin) {
				if(_state == State.PlayerWin)
					SendEvent("win");
				else
					SendEvent("lose");
				// Entering Stopped keeps the event from being sent again.
				_state = State.Stopped;
			}
		}
	}

    private void OnCancelClickedHandler( object sender, System.EventArgs args ) 
    {
		// Quit is sent only while the game has not stopped.
		if (_state != State.Stopped) {
			SendEvent("quit");
		}
	}

	private GuiMarble SpawnMarble(int iRow, int iMarble)
	{
		// Builds a layout path per row and index, e.g. R1M2 for row 1, marble 2.
		string path = "R" + iRow + "M" + iMarble;
		GuiMarble marble = Application.GuiElementFactory.
			CreatePropertyBound<GuiMarble>("Minigames/PickingStones/Marbles/" + path, 
            _background);
		marble.ZDepth = _background.ZDepth - 1;
		marble.Row = iRow;
		marble.SharedSettings = _settings;
		marble.BoardContext = this;
		marble.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f));
		marble.Visible = true;
		marble.Substantial = false;
		return marble;
	}

	#region INimBoardContext implementation
	public bool IsPickable(GuiMarble marble)
	{
		// Nothing is pickable outside the player's turn.
		if (_state != State.PlayerTurn)
			return false;

		// First throws if the marble is in no row.
		List<GuiMarble> myRow = _marbleRows.First(row => row.Contains(marble));
		// A marble is pickable only while no marble in another row is selected.
		bool otherRowSelected = _marbleRows.Where(row2 => row2 != myRow).Any(row2 => row2.Any(m => m.IsSelected()));
		return !otherRowSelected; 
	}
	#endregion
}
}
