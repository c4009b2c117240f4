/*
 * Runs a grid puzzle minigame in which the player steers an avatar across tiles while golems and
 * boulders move in response. The room is parsed from the embedded level text into a RoomState, and
 * TrapDodgeLogic evaluates it and applies each move. Update runs every frame while not paused: it
 * reads the win/loss state, takes one queued or keyboard input, applies it, and redraws every tile
 * and the avatar. Stick, click and back-button handlers only fill a one-slot input queue. The
 * logic's move events reposition or hide mob sprites. Fade-effect callbacks chain the exit: avatar
 * fade-out, then background fade-out, then teardown after a win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.InputProvider;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    [Minigame("minigames_trapdodge")]
    public class MgTrapDodge : AbstractMinigame, ITrapDodgeBordContext
    {
        /// <summary>
        /// Progress of the minigame as seen by this class; it is separate from the state
        /// TrapDodgeLogic reports.
        /// </summary>
        enum State
        {
            Init,
            Playing,
            Win,
            Lost
        }

        enum UserInput
        {
            None,
            Abort,
            Left,
            Right,
            Up,
            Down,
        }


        /// <summary>
        /// Room layout read by RoomState.FromString on every start and reset, so each run begins
        /// from the same layout.
        /// </summary>
        string _level = 
            "6 6\r\n" +
            "3 5\r\n" +
            "0 8 6 4 6 A\r\n" +
            "0 7 7 8 7 7\r\n" +
            "1 0 C 0 4 0\r\n" +
            "0 8 0 4 1 0\r\n" +
            "0 6 6 8 1 0\r\n"+
            "1 0 0 0 0 0\r\n";

        private GuiSprite _background = null;
        private TrapDodgeLogic _logic = null;
        private RoomState _roomState = null;
        private TrapDodgeSettings _settings = null;
        /// <summary>
        /// Tile sprites keyed by "R{x}C{y}", the same key Visualize builds to find them again.
        /// </summary>
        private Dictionary<string, GuiTile> _tiles = null;
        /// <summary>
        /// Golem and boulder sprites in spawn order; the avatar is kept separately in _avatar.
        /// </summary>
        private List<GuiMob> _mobs = null;
        private Container _board = null;
        private GuiMob _avatar = null;
        private State _state = State.Init;
        private bool _pause = false;

        /// <summary>
        /// Single-slot input buffer: a newer stick, click or back input overwrites an unread one,
        /// and EvalUserInput clears it when read.
        /// </summary>
        private UserInput _inputQueue = UserInput.None;


        public MgTrapDodge(MinigameManager manager)
            : base(manager)
        {
            
        }

        /// <summary>
        /// Each row shifts horizontally by 2*y per column and by -Width*y. Example with OffsetX 0,
        /// TileWidth 100 and a room width of 6: field (2, 1) gives X = 2*(100+2) - 6 = 198, and Y =
        /// OffsetY + TileHeight.
        /// </summary>
        public Position FieldToBoardPosition(int x, int y)
        {
            var newX = _settings.OffsetX + (x*(_settings.TileWidth + 2*y)) - (_roomState.Width*y);
            var newY = _settings.OffsetY + y*(_settings.TileHeight);
            return new Position(newX, newY);
        }

        public override void StartMinigame()
        {
            Application.GameControl.BlockInteraction(BlockOperations.Minigame);
            _settings = Application.ResourceManager.GetResource<TrapDodgeSettings>("GUI/Minigames/TrapDodge/Settings");
            _roomState = RoomState.FromString(_level);
			
            // _state leaves Init on the first start and never returns to it, so later starts take
            // the Reset path and reuse the sprites already built.
            if (_state == State.Init)
                Init();
            else
               Reset();

            // Hidden so the avatar fades in only when the background fade-in finishes (see
            // OnBackgroundFXDoneHandler).
            _avatar.Visible = false;
            _inputQueue = UserInput.None;
            _state = State.Playing;
        }

        public override void StopMinigame()
        {


            base.StopMinigame();

            Application.GameControl.UnblockInteraction(BlockOperations.Minigame);

        }


        public override void Pause()
        {
            base.Pause();
            // The flag is set before hiding, so the background fade-out callback does not show the
            // avatar again.
            _pause = true;

            _background.Hide();
        }

        public override void Resume()
        {
            // The flag is cleared before Show, so the background fade-in callback can show the
            // avatar again.
            _pause = false;
            _background.Show();
            
            base.Resume();
        }

        private void Init()
        {
            // Priority 50 must match the UnRegisterAction call in Destroy.
            Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;
            Application.InputManager.RegisterAction(InputAction.BackAction, OnBackActionHandler, 50);

            _logic = new TrapDodgeLogic();
            _logic.BoulderMoveEvent += OnBoulderMove;
            _logic.GolemMoveEvent += OnGolemMove;

            _background = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/TrapDodge/Background", Application.GuiSystem.Screen);
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
            _background.Visible = false;
            _background.Pickable = true;
            _background.OnEffectDone += OnBackgroundFXDoneHandler;
            // Starting the fade-in here makes OnBackgroundFXDoneHandler show the avatar once the
            // fade-in completes.
            _background.Show();
            _background.OnClicked += OnClickedHandler;
            _background.Clickable = true;

            _board = Application.GuiElementFactory.Create<Container>("Minigames/TrapDodge/Board", _background);
            _board.VAnchor = Container.VerticalAlignment.Center;
            _board.VOrigin = Container.VerticalAlignment.Center;
            _board.HAnchor = Container.HorizontalAlignment.Center;
            _board.HOrigin = Container.HorizontalAlignment.Center;
            _board.Width = 800;
            _board.Height = 700;
            _board.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
            _board.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
            _board.OnEffectDone += OnBackgroundFXDoneHandler;

            _tiles = new Dictionary<string, GuiTile>();
            _mobs = new List<GuiMob>();

            // Requires _roomState to be parsed already, which StartMinigame does before calling
            // Init.
            for (int x = 0; x < _roomState.Width; x++)
            {
                for (int y = 0; y < _roomState.Height; y++)                
                    SpawnTile(x, y, _roomState[x, y]);              
            }

            _avatar = SpawnMob(_roomState.AvatarPosition, "Mob_Player");

            _avatar.AddShowEffect(EffectFactory.AlphaFadeIn(1.0f));
            _avatar.AddHideEffect(EffectFactory.AlphaFadeOut(1.0f));
            _avatar.OnEffectDone += OnBackgroundFXDoneHandler;

            foreach (Position pos in _roomState.GolemPositions)
            {
                _mobs.Add(SpawnMob(pos, "Mob_Golem"));
            }

            foreach (Position pos in _roomState.BoulderPositions)
            {
                _mobs.Add(SpawnMob(pos, "Mob_Boulder"));
            }


        }

        private void Reset()
        {
            _background.Show();
            _board.Show();

            _state = State.Playing;

            // Parses the level again so that moves from the previous run are discarded.
            _roomState = RoomState.FromString(_level);

            var it = _mobs.GetEnumerator();

            it.MoveNext();

            it.Current.Field = _roomState.AvatarPosition;

            foreach (Position pos in _roomState.GolemPositions)
            {
                it.Current.Field = pos;
                it.MoveNext();
            }

            foreach (Position pos in _roomState.BoulderPositions)
            {
                it.Current.Field = pos;
                it.MoveNext();
            }

            // Shows every mob again, including any that a move event hid during the previous run.
            foreach (var mob in _mobs)
            {
                mob.Show();
            }
        }

        private GuiMob SpawnMob(Position pos, string textureKey)
        {
            var go = Application.GuiElementFactory.Create<GuiMob>("Minigames/TrapDodge/Tiles/Mob", _board);
            go.BoardContext = this;
            go.Pickable = false;
            go.HOrigin = Container.HorizontalAlignment.Center;
            go.VOrigin = Container.VerticalAlignment.Center;
            go.VAnchor = Container.VerticalAlignment.Center;
            go.HAnchor = Container.HorizontalAlignment.Center;
            // Mobs and tiles sit at fixed depth offsets below the background (-2 and -1), so both
            // layers stay ordered relative to it.
            go.ZDepth = _background.ZDepth - 2;
            go.Field = pos;

            // If no state texture has this name, the mob keeps whatever atlas the factory gave it.
            var texture = _settings.StateTextures.Where(e => e.Name == textureKey).FirstOrDefault();

            if(texture != null)
                go.TextureAtlas = texture.Texture;

            return go;
        }

        private GuiTile SpawnTile(int x, int y, TileType type)
        {
            // Example: x = 2, y = 3 gives "R2C3". The name is used both in the resource path and
            // as the _tiles key, and a repeated key replaces the earlier tile.
            var tileName = "R" + x + "C" + y;
            var go = Application.GuiElementFactory.Create<GuiTile>("Minigames/TrapDodge/Tiles/" + tileName, _board);
            go.SharedSettings = _settings;
            go.TileType = type;
            go.X = x;
            go.Y = y;
            go.HOrigin = Container.HorizontalAlignment.Center;
            go.VOrigin = Container.VerticalAlignment.Center;
            go.VAnchor = Container.VerticalAlignment.Center;
            go.HAnchor = Container.HorizontalAlignment.Center;
            go.ZDepth = _background.ZDepth - 1;
            go.Pickable = false;
            go.Visible = true;

            _tiles[tileName] = go;

            return go;

        }

        private void OnGolemMove(object sender, TrapDodgeLogic.MoveEventArgs e)
        {
            // Matches the first mob of any kind that stands on e.From. A golem-type tile moves the
            // mob to e.To; any other tile type hides it.
            GuiMob mob = _mobs.Where(m => m.Field.Equals(e.From)).FirstOrDefault();
            if (mob != null)
            {
                if (e.Type == TileType.Golem || e.Type == TileType.GolemOnBrittle || e.Type == TileType.GolemOnFilledPit)
                    mob.Field = e.To;
                else
                    mob.Hide();
            }
        }

        private void OnBoulderMove(object sender, TrapDodgeLogic.MoveEventArgs e)
        {
            // Same lookup as OnGolemMove. Only Boulder or BoulderOnFilledPit moves the sprite;
            // anything else hides it.
            GuiMob mob = _mobs.Where(m => m.Field.Equals(e.From)).FirstOrDefault();
            if (mob != null)
            {
                if (e.Type == TileType.Boulder || e.Type == TileType.BoulderOnFilledPit)
                    mob.Field = e.To;
                else
                    mob.Hide();
            }

        }

        private void OnBackgroundFXDoneHandler(object sender, EventArgs args)
        {
            // Exit chain: the avatar fades out, then the background fades out. After a win,
            // Destroy runs when that fade-out finishes. After a loss, no branch matches, so the
            // background stays in place. Events from _board match no branch.
            if (sender == _background && _state == State.Win)
            {
                Destroy();
            }
            else if (sender == _background && _state == State.Playing && !_pause)
            {
                _avatar.Show();
                
            }
            else if (sender == _avatar && (_state == State.Lost || _state == State.Win))
            {
                _background.Hide();
               
            }
        }

        private void Destroy()
        {

            // The null check makes a repeated call do nothing, because _background is cleared at
            // the end.
            if (_background != null)
            {
                Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
                _logic.BoulderMoveEvent -= OnBoulderMove;
                _logic.GolemMoveEvent -= OnGolemMove;
                _background.OnEffectDone -= OnBackgroundFXDoneHandler;
                _board.OnEffectDone -= OnBackgroundFXDoneHandler;
                _avatar.OnEffectDone -= OnBackgroundFXDoneHandler;
                Application.GuiElementFactory.Destroy(_background);
                _background = null;
            }
        }

        private void Visualize(RoomState state)
        {
            for (int x = 0; x < state.Width; x++)
            {
                for (int y = 0; y < state.Height; y++)
                {
                    var tileName = "R" + x + "C" + y;
                    var pos = FieldToBoardPosition(x, y);

                    var tile = _tiles[tileName];
                    tile.TileType = state[x, y];
                    tile.Width = _settings.TileWidth;
                    tile.Height = _settings.TileHeight;
                    tile.X = pos.X;
                    tile.Y = pos.Y;
                }
            }

            _avatar.Field = state.AvatarPosition;
            _avatar.Width = _settings.TileWidth;
            _avatar.Height = _settings.TileHeight;
        }

        private void OnMainVectorChanged(Vector2 dir)
        {
			
			// Atan2(x, y) measures the angle from +y toward +x: 0° is up, 90° is right, 180° is
			// down and -90° is left. DeltaAngle wraps the difference, so 170° and -170° both fall
			// within 45° of down. A vector at exactly 45° matches no branch and leaves the queue
			// unchanged.
			var angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
			
			if (Mathf.Abs(Mathf.DeltaAngle(90f * 0, angle)) < 45f)
                _inputQueue = UserInput.Up;

			if (Mathf.Abs(Mathf.DeltaAngle(90f * 1, angle)) < 45f)
                _inputQueue = UserInput.Right;

			if (Mathf.Abs(Mathf.DeltaAngle(90f * 2, angle)) < 45f)
                _inputQueue = UserInput.Down;

			if (Mathf.Abs(Mathf.DeltaAngle(90f * -1, angle)) < 45f)
                _inputQueue = UserInput.Left;

        }

        private bool OnBackActionHandler(InputAction type, InputManager.InputState state, bool handled)
        {

            // Only the release (Deactivated) queues an abort and reports the action handled; every
            // other phase returns false.
            if (state == InputManager.InputState.Deactivated)
            {
                _inputQueue = UserInput.Abort;
                return true;
            }
            else
            {
                return false;
            }
        }

        void OnClickedHandler(object sender, EventArgs args)
        {
           
            if (Application.Cursor.Position != null)
            {
                var c = Application.Cursor.Position.Value;
                // The offset from the avatar picks the direction by its larger axis. A negative y
                // counts as Up. When |x| equals |y|, no direction is queued.
                var dir = c - _avatar.ScreenPos;

                // A click outside the board rectangle aborts the game instead of moving.
                if (!_board.ScreenRect.Contains(c))
                    _inputQueue = UserInput.Abort;
                else if (dir.y < 0 && Math.Abs(dir.x) < Math.Abs(dir.y))
                    _inputQueue = UserInput.Up;
                else if (dir.y > 0 && Math.Abs(dir.x) < Math.Abs(dir.y))
                    _inputQueue = UserInput.Down;
                else if (dir.x < 0 && Math.Abs(dir.x) > Math.Abs(dir.y))
                    _inputQueue = UserInput.Left;
                else if (dir.x > 0 && Math.Abs(dir.x) > Math.Abs(dir.y))
                    _inputQueue = UserInput.Right;
               
               
            }
        }

        private UserInput EvalUserInput()
        {

            // Queued input takes priority over the keyboard, and only one input is returned per
            // frame.
            if (_inputQueue != UserInput.None)
            {
                UserInput tmp = _inputQueue;
                _inputQueue = UserInput.None;
                return tmp;
            }


            // Only one arrow key is read per frame, checked in the order Down, Up, Left, Right.
            if (Input.GetKeyDown(KeyCode.DownArrow))
                return UserInput.Down;

            if (Input.GetKeyDown(KeyCode.UpArrow))
                return UserInput.Up;

            if (Input.GetKeyDown(KeyCode.LeftArrow))
                return UserInput.Left;


            if (Input.GetKeyDown(KeyCode.RightArrow))
                return UserInput.Right;


            return UserInput.None;
        }

        public override void Update()
        {
            if (_pause) return;

            // The state is evaluated before this frame's input is applied, so the outcome of a
            // move is detected on the next frame.
            TrapDodgeLogic.State state = _logic.EvalState(_roomState);

            // Input is read and cleared even when the game is already won or lost, so it is
            // discarded rather than kept.
            UserInput input = EvalUserInput();
            if (state == TrapDodgeLogic.State.Default)
            {

                if (input == UserInput.Down)
                    _roomState = _logic.Act(_roomState, TrapDodgeLogic.Action.MoveSouth);

                if (input == UserInput.Up)
                    _roomState = _logic.Act(_roomState, TrapDodgeLogic.Action.MoveNorth);

                if (input == UserInput.Left)
                    _roomState = _logic.Act(_roomState, TrapDodgeLogic.Action.MoveWest);

                if (input == UserInput.Right)
                    _roomState = _logic.Act(_roomState, TrapDodgeLogic.Action.MoveEast);

                if (input == UserInput.Abort)
                {
                    SendEvent("lose");
                    _state = State.Lost;
                    _avatar.Hide();
                }

               

            }
            else if (state == TrapDodgeLogic.State.PlayerLost)
            {
                // Guarded by _state so "lose" is sent and the avatar hidden only once, even though
                // the logic keeps reporting PlayerLost every frame.
                if (_state != State.Lost)
                {
                    _state = State.Lost;
                    SendEvent("lose");
                    _avatar.Hide();
                }
            }
            else if (state == TrapDodgeLogic.State.PlayerWon)
            {

                // Likewise, "win" is sent once. Hiding the avatar starts the fade chain that ends
                // in Destroy.
                if (_state != State.Win)
                {
                    _state = State.Win;
                    SendEvent("win");

                    
                    _avatar.Hide();

                }
            }

            // Redraws all tiles and the avatar on every unpaused frame, including after a win or
            // loss.
            Visualize(_roomState);

        }
    }
}
