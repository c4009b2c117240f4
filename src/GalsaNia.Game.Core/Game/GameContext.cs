/*
 * Runtime hub for one running game. It owns the avatar, party, inventory and the sequence, dialog,
 * minigame, quest, global and achievement subsystems, each built with a reference back to this
 * context. It also holds the GameState that scene, shot and character changes are written to.
 * Scene and character lookups resolve ids from that state through the pools on every read, so they
 * follow the state without caching. Hand and mouse-over item changes and game-state saving are
 * announced through events, and Destroy tears everything down.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class GameContext
    {
        /// <summary>
        /// Counts live contexts. It is incremented in the constructor and decremented only in the
        /// finalizer, so a destroyed context stays counted until the garbage collector finalizes
        /// it.
        /// </summary>
        public  static int  ContextCount = 0;

        /// <summary>
        /// True while a character switch moves to that character's scene; GoToScene resets it at
        /// its end.
        /// </summary>
        protected bool _isMultiCharacterSceneChanged = false;
        protected Avatar _avatar;
        protected GameState _currentState;
        ItemAsset _mouseOverItem;
        ItemAsset _handItem;
        protected Party _party;
        protected Inventory _inventory;
        protected ActionSequencePlayer _seqPlayer;
        protected DialogSystem _dialogSystem;
        protected MinigameSystem _mgSystem;
        protected QuestSystem _questSystem;
        protected GlobalSystem _globalSystem;
        protected AchievementSystem _achievementSystem;

        public GameContext()
        {
            _avatar = new Avatar(this);
            _party = new Party(this);
            _inventory = new Inventory(this);
            _seqPlayer = new ActionSequencePlayer(this);
            _dialogSystem = new DialogSystem(this);
            _mgSystem = new MinigameSystem(this);
            _questSystem = new QuestSystem(this);
            _globalSystem = new GlobalSystem(this);
            _achievementSystem = new AchievementSystem(this);
            ContextCount++;
        }

        ~GameContext()
        {
            ContextCount--;
        }

        public Avatar Avatar
        {
            get { return _avatar; }
            set { _avatar = value; }
        }

        public GameState GameState { get { return _currentState; } set { _currentState = value; } }

        public Scene ParentScene
        {
            get
            {
                // Both scene lookups need GameState to be set. ParentScene yields null when the
                // parent reference does not resolve to a Scene.
                Scene currentScene = PoolManager.Instance.GetPool<ScenePool>().GetTypedAssetById(_currentState.GetCurrentSceneId());
                return currentScene.ParentScene.ReferencedAsset as Scene;
            }
        }
        public Scene CurrentScene
        {
            get
            {
                Scene currentScene = PoolManager.Instance.GetPool<ScenePool>().GetTypedAssetById(_currentState.GetCurrentSceneId());
                return currentScene;
            }
        }

        public bool IsMultiCharacterSceneChanged
        {
            get { return _isMultiCharacterSceneChanged; }
        }

        public Character CurrentCharacter
        {
            get
            {
                Character current = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(_currentState.GetCurrentCharacterId());
                return current;
            }
        }

        public ItemAsset MouseOverItem
        {
            get { return _mouseOverItem; }
            set
            {
                // Reference comparison: assigning the same item again fires no event. The old item
                // is captured before assignment so handlers receive both the old and new items.
                if (_mouseOverItem != value)
                {
                    ItemAsset oldItem = _mouseOverItem;
                    _mouseOverItem = value;
                    DispatchMouseOverItemChangedEvent(oldItem, value);
                }
            }
        }

        public ItemAsset HandItem
        {
            get { return _handItem; }
            set
            {
                if (_handItem != value)
                {
                    ItemAsset oldItem = _handItem;
                    _handItem = value;
                    DispatchHandItemChangedEvent(oldItem, value);
                    GameCoreLogger.Log("Set Hand Item");
                }
            }
        }

        public Party Party
        {
            get { return _party; }
        }

        public Inventory Inventory
        {
            get { return _inventory; }
        }

        public ActionSequencePlayer SequencePlayer
        {
            get { return _seqPlayer; }
        }

        public DialogSystem DialogSystem
        {
            get { return _dialogSystem; }
        }

        public MinigameSystem MinigameSystem
        {
            get { return _mgSystem; }
        }

        public QuestSystem QuestSystem
        {
            get { return _questSystem; }
        }

        public GlobalSystem GlobalSystem
        {
            get { return _globalSystem; }
        }

        public AchievementSystem AchievementSystem
        {
            get { return _achievementSystem; }
        }

        /// <summary>
        /// Event is called before the game state is copied for saving. Handlers are able to modify the game state (e.g. remove threads)
        /// </summary>
        public Util.EventUtil<PreGameStateCopiedHandler> PreGameStateSaving = new Util.EventUtil<PreGameStateCopiedHandler>();

        /// <summary>
        /// Event is called if Game State is copied for saving
        /// </summary>
        public Util.EventUtil<GameStateCopiedHandler> GameStateSaving = new Util.EventUtil<GameStateCopiedHandler>();

        public delegate void PreGameStateCopiedHandler();
        public delegate void GameStateCopiedHandler(XmlDocument gamestate);

        public XmlDocument CopyGameState()
        {
            // Order matters: pre-saving handlers can still alter the game state before it is
            // serialized, and the saving handlers then receive the finished XML document.
            PreGameStateSaving.Invoke(new object[0]);
            XmlDocument gamestate = GameState.SaveToXml();
            GameStateSaving.Invoke(new object[] { gamestate });
            return gamestate;
        }

        public virtual void SetCurrentCharacter(Character character)
        {
            // Clearing the hand item first fires HandItemChanged when an item was held, so the
            // previous character's hand item is dropped.
            this.HandItem = null;
            this.GameState.SetCurrentCharacterId(character.Id);
            this.Avatar.Character = character;
            this.Inventory.CurrentCharacter = character.Id;
            Scene currentScene = character.GetCurrentScene();
            if (currentScene != null)
            {
                // The flag is set before GoToScene so the scene Leave and Enter handlers can
                // recognise a character switch. If the character's scene is already current,
                // GoToScene returns early and the flag stays true.
                _isMultiCharacterSceneChanged = true;
                GoToScene(currentScene);
            }
        }

        public virtual void GoToScene(Scene scene, string shot = "default")
        {
            if (scene == null)
            {
                return;
            }
            // A null target or the already current scene is ignored, so no Leave or Enter events
            // fire.
            if(scene == CurrentScene)
            {
                return;
            }
            string oldSceneId = null;
            if (CurrentScene != null)
            {
                // The old scene is told which scene comes next; the new scene later receives the
                // previous id, which is null for the first scene.
                CurrentScene.Logic.Send("scene.Leave", scene.Id);
                oldSceneId = CurrentScene.Id;
            }
            // Once the id is written, CurrentScene resolves to the new scene, which is why the
            // Enter event below reaches it.
            this.GameState.SetCurrentSceneId(scene.Id);
            this.GameState.SetCurrentShot(shot);
            scene.CurrentShotName = shot;
            if (this.Avatar.Character != null)
            {
                this.Avatar.Character.SetCurrentScene(scene.Id);
            }
            if (CurrentScene != null)
            {
                CurrentScene.Logic.Send("scene.Enter", oldSceneId);
            }
            _isMultiCharacterSceneChanged = false;
        }

        public virtual void SetCurrentShot(string shot)
        {
            // Nothing happens if the shot is unchanged. The scene's shot name is set before the
            // event so handlers see the new shot, and the game state is updated last.
            if (this.GameState.GetCurrentShot() != shot)
            {
                CurrentScene.CurrentShotName = shot;
                CurrentScene.Logic.Send("Scene.shot", CurrentScene.CurrentShotName);
                this.GameState.SetCurrentShot(CurrentScene.CurrentShotName);
               
            }
        }

        public virtual void ReturnToParentScene()
        {
            // If the parent reference does not resolve to a Scene, GoToScene receives null and
            // does nothing.
            GoToScene(CurrentScene.ParentScene.ReferencedAsset as Scene);
        }

        public class ItemChangedEventArgs
        {
            public ItemAsset OldItem;
            public ItemAsset NewItem;
            public ItemChangedEventArgs(ItemAsset oldItem, ItemAsset newItem)
            {
                this.OldItem = oldItem;
                this.NewItem = newItem;
            }
        }
        public delegate void ItemChangedEventHandler(GameContext sender, ItemChangedEventArgs e);

        public Util.EventUtil<ItemChangedEventHandler> MouseOverItemChanged = new Util.EventUtil<ItemChangedEventHandler>();
        public Util.EventUtil<ItemChangedEventHandler> HandItemChanged = new Util.EventUtil<ItemChangedEventHandler>();

        private void DispatchMouseOverItemChangedEvent(ItemAsset oldItem, ItemAsset newItem)
        {
            MouseOverItemChanged.Invoke(new object[] { this, new ItemChangedEventArgs(oldItem, newItem) });
        }
        private void DispatchHandItemChangedEvent(ItemAsset oldItem, ItemAsset newItem)
        {
            HandItemChanged.Invoke(new object[] { this, new ItemChangedEventArgs(oldItem, newItem) });
        }

        public virtual void SendToLogic(AssetLogic l, string eventstring, object data, float delaytime)
        {
            // A zero delay sends the event at once; any other delay queues it in the game state
            // under the controlled asset's id. Data passes through as string, so non-string data
            // becomes null, and without a game state a delayed event is dropped.
            if (delaytime == 0)
            {
                l.Send(eventstring, data);
            }
            else
            {
                if (this.GameState != null)
                {
                    this.GameState.AddDelayedEvent(l.ControlledAsset.Id, eventstring, data as string, delaytime);
                }
            }
        }

        public virtual void Destroy()
        {
            // Each subsystem is destroyed before its reference is cleared, and the saving events
            // lose their handlers. The items are cleared through the fields, so no change events
            // fire.
            _currentState = null;

            _avatar.Destroy();
            _party.Destroy();
            _inventory.Destroy();
            _seqPlayer.Destroy();
            _dialogSystem.Destroy();
            _mgSystem.Destroy();
            _questSystem.Destroy();
            _globalSystem.Destroy();
            _achievementSystem.Destroy();
            _avatar = null;
            _party = null;
            _inventory = null;
            _seqPlayer = null;
            _dialogSystem = null;
            _mgSystem = null;
            _questSystem = null;
            _globalSystem = null;
            _achievementSystem = null;
            PreGameStateSaving.Clear();
            GameStateSaving.Clear();
            this.GameState = null;
            _mouseOverItem = null;
            _handItem = null;
        }
    }
}
