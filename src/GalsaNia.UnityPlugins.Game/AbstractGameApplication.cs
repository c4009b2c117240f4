/*
 * Acts as the single process-wide hub of the game: a factory-created subclass builds every
 * application component in its constructor. It then starts them in rounds, each time initializing
 * the components whose MayInitialize allows it, and the application counts as initialized once
 * none remain pending or uninitialized. Afterwards it forwards Unity callbacks and its own state,
 * context, config, scene, shot and resolution events to every component in creation order, with
 * each call in its own try/catch. Starting a chapter runs as coroutines on a persistent helper
 * object: stop any running game, load chapter and resources, build a new GameContext and control,
 * start their systems, load assets in time-budgeted slices and change to the start scene. Pausing
 * is a set of reason flags that drive Time.timeScale and sound, and data, episode and user paths
 * are resolved here too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.Media;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
using System.Xml;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using Debug = UnityEngine.Debug;

namespace GalsaNia.UnityPlugins.Game {
    public abstract class AbstractGameApplication {

        /// <summary>
        /// Returned by GetGameName and used as the folder name in GetUserPath.
        /// </summary>
        public const string GAME_NAME = "Bout2";
        public const int EPISODE_START_SCORE = 1000;
        public const int HOTSPOT_COST = 10;
        public const int HINT_COST = 100;

        public const string LAYER_ASSET_PICKING = "Asset Picking";
        public const string LAYER_MOVEMENT_PICKING = "Movement Picking";
        public const string LAYER_GROUNDTYPE = "Groundtype";

        public const string ANIMATION_EVENT_FUNCTION_NAME = "SetAnimationEvent";
        public const string SFX_EVENT_FUNCTION_NAME = "PlaySound";
        public const string STEPSOUND_LEFT_FUNCTION_NAME = "LeftDown";
        public const string STEPSOUND_RIGHT_FUNCTION_NAME = "RightDown";
        public const string CAMERA_ANIMATION_SRC_TAG = "CameraAnimationSource";
        

        /// <summary>
        /// Set only by Initialize; Instance stays null until then.
        /// </summary>
        private static AbstractGameApplication instance;

        /// <summary>
        /// Static event raised by SetApplicationInitialized after the post-init work, so listeners
        /// need no reference to the instance.
        /// </summary>
        public static EventUtil<Action> AppInitComplete = new EventUtil<Action>();

        /// <summary>
        /// Creates the concrete subclass through GameApplicationFactory on the first call and
        /// starts component initialization; later calls return the same instance without re-running
        /// anything. InitializeComponents runs only after the constructor has returned, so every
        /// component already exists when the first activation round begins.
        /// </summary>
        public static AbstractGameApplication Initialize() {
            if (instance == null) {
                instance = GameApplicationFactory.CreateInstance();
                instance.InitializeComponents();
            }

            return instance;
        }

        public static AbstractGameApplication Instance {
            get { return instance; }
        }

        /// <summary>
        /// Set by SetApplicationInitialized; OnUpdate and OnApplicationPause do nothing until it is
        /// true.
        /// </summary>
        protected bool _initialized = false;

        public bool Initialized {
            get { return _initialized; }
        }

        private bool _benchmarkActive = false;

        public bool BenchmarkActive {
            get {
                return _benchmarkActive;
            }
            set {
                _benchmarkActive = value;
            }
        }

        public static void RaiseAppInitComplete() {
            AppInitComplete.Invoke();
        }

        /// <summary>
        /// Holder object created in the constructor and kept across scene loads; it carries the
        /// ApplicationScript that runs every coroutine.
        /// </summary>
        private GameObject _generatedGameObject;

        public GameObject GeneratedGameObject {
            get { return _generatedGameObject; }
        }

        private ApplicationScript _applicationScript;

        public ApplicationScript ApplicationScript {
            get { return _applicationScript; }
        }

        private ApplicationState _currentApplicationState;

        public ApplicationState ApplicationState {
            get { return _currentApplicationState; }
        }

        private GameContext _currentContext;

        public GameContext GameContext {
            get { return _currentContext; }
        }

        private UnityGameControl _currentControl;

        public UnityGameControl GameControl {
            get { return _currentControl; }
        }

        /// <summary>
        /// Every component in creation order; this is the order of all OnUpdate, OnLateUpdate and
        /// event broadcasts.
        /// </summary>
        protected List<AbstractApplicationComponent> _components;

        public List<AbstractApplicationComponent> Components {
            get { return _components; }
        }

        /// <summary>
        /// Initialization bookkeeping: a component starts in this list, moves to _pendingComponents
        /// when its Init is called, and to _initializedComponents when ComponentInitialized reports
        /// it.
        /// </summary>
        protected List<AbstractApplicationComponent> _unititializedComponents;

        protected List<AbstractApplicationComponent> _pendingComponents;

        protected List<AbstractApplicationComponent> _initializedComponents;

        public List<AbstractApplicationComponent> InitializedComponents {
            get { return _initializedComponents; }
        }

        /// <summary>
        /// Bit set of pause reasons; the game counts as paused while any bit is set.
        /// </summary>
        private PauseOperations _paused = PauseOperations.None;

        /// <summary>
        /// Time budget in milliseconds for one slice of asset loading in StartGame; 1000 / 30 is 33
        /// with integer division.
        /// </summary>
        public virtual int FrameLoadDuration {
            get {
                // 30 FPS
                return 1000 / 30;
            }
        }

        /// <summary>
        /// When true, StartGame, UnloadGame and context changes force garbage collections at extra
        /// points.
        /// </summary>
        public virtual bool ForceGarbageCollector {
            get {
                return false;
            }
        }

        public virtual float TextScale {
            get {
                return 1f;
            }
        }

        public virtual float GuiScale {
            get {
                return 1f;
            }
        }

        /// <summary>
        /// Measures from InitializeComponents to SetApplicationInitialized for the init log line.
        /// </summary>
        protected Stopwatch _initTimer = new Stopwatch();

        /// <summary>
        /// Handlers run one by one in PostInitComponents after all components are initialized,
        /// before AppPostInit.
        /// </summary>
        public EventUtil<ApplicationEventHandler> PostInit = new EventUtil<ApplicationEventHandler>();

        public bool ActionAutosave { get; set; }

        /// <summary>
        /// Multiplier written to Time.timeScale at the end of each frame by LatestUpdate while not
        /// paused; the constructor sets it to 1.
        /// </summary>
        public float GameSpeed { get; set; }
        
        public Config Config {
            get;
            protected set;
        }

        public QualityManager QualityManager {
            get;
            protected set;
        }

        public ResourceManager ResourceManager {
            get;
            protected set;
        }

        public SavegameManager SavegameManager {
            get;
            protected set;
        }

        public AchievementManager Achievements {
            get;
            protected set;
        }

        public ChapterLoader ChapterLoader {
            get;
            protected set;
        }

        public Picking Picking {
            get;
            protected set;
        }

        public MouseCursor Cursor {
            get;
            protected set;
        }

        public SceneManager SceneManager {
            get;
            protected set;
        }

        public CameraManager CameraManager {
            get;
            protected set;
        }

        public EffectManager EffectManager {
            get;
            protected set;
        }

        public FilterManager FilterManager {
            get;
            protected set;
        }

        public SoundManager SoundManager {
            get;
            protected set;
        }

        public GuiSystem GuiSystem {
            get;
            protected set;
        }

        public NetworkManager Network {
            get;
            protected set;
        }

        public MinigameManager Minigames {
            get;
            protected set;
        }

        public PartyManager Party {
            get;
            protected set;
        }

        public NotificationManager Notifications {
            get;
            protected set;
        }

        public AbstractIAPManager InAppPurchases {
            get;
            protected set;
        }

        public AppRater AppRater {
            get;
            protected set;
        }

        public FileSystem FileSystem {
            get;
            protected set;
        }

        public OBBManager OBBManager {
            get;
            protected set;
        }

        public SystemEventManager SystemEvents {
            get;
            protected set;
        }

        public InputManager InputManager {
            get;
            protected set;
        }

        public AbstractVideoPlayer VideoPlayer {
            get;
            protected set;
        }

        public BonusMaterialManager BonusMaterialManager {
            get;
            protected set;
        }

        public GuiElementFactory GuiElementFactory {
            get;
            protected set;
        }

        public InGameViewManager InGameViewManager {
            get;
            protected set;
        }

        public BookMenuViewManager BookMenuViewManager {
            get;
            protected set;
        }

        public AvatarView AvatarView {
            get;
            protected set;
        }

        public BookMenuView BookView {
            get;
            protected set;
        }

        public LoadingScreenView LoadingScreenView {
            get;
            protected set;
        }

        public BusyView BusyView {
            get;
            protected set;
        }

        public SplashScreenView SplashScreenView {
            get;
            protected set;
        }

        public StartScreenView StartScreenView {
            get;
            protected set;
        }

        public NotificationView NotificationView {
            get;
            protected set;
        }

        public ControllerPickingView ControllerPickingView {
            get;
            protected set;
        }

        public TouchPickingView TouchPickingView {
            get;
            protected set;
        }

        public CreditsView CreditsView {
            get;
            protected set;
        }

        public DebugView.DebugView DebugView {
            get;
            protected set;
        }

        /// <summary>
        /// Cached result of the player branch of GetDataPath; stays null until the first lookup.
        /// </summary>
        private string _dataPath = null;
        /// <summary>
        /// Cached by GetGameVersion after the first read.
        /// </summary>
        private string _version;

        public delegate void ApplicationEventHandler();
        public delegate void ApplicationSceneChangeEventHandler(Scene targetScene);

        /// <summary>
        /// Order matters here: the core logger callback is set before any component exists, the
        /// ApplicationScript must exist before RunAsync can start LatestUpdate, and
        /// RegisterComponentEvents needs Config, SceneManager and CameraManager already created by
        /// CreateApplicationComponents. Components are only constructed here; their Init calls wait
        /// for InitializeComponents.
        /// </summary>
        public AbstractGameApplication() {

            UnityEngine.Application.runInBackground = true;
            UnityEngine.Application.backgroundLoadingPriority = ThreadPriority.Low;
            AudioSettings.speakerMode = AudioSettings.driverCaps;

            GameCoreLogger.Callback = CoreLog;

            PathUtil.Initialize(this);

            ActionAutosave = false;
            GameSpeed = 1f;

            // DontDestroyOnLoad keeps this object, and with it the ApplicationScript and its
            // coroutines, alive across Unity scene loads.
            _generatedGameObject = new GameObject("## GENERATED ##");
            UnityEngine.Object.DontDestroyOnLoad(_generatedGameObject);

            _applicationScript = _generatedGameObject.AddComponent<ApplicationScript>();
            _applicationScript.SetApplication(this);

            _currentApplicationState = ApplicationState.None;

            // The screen is kept awake from start-up; SetApplicationState relaxes this in menus.
            UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _components = new List<AbstractApplicationComponent>();
            _unititializedComponents = new List<AbstractApplicationComponent>();
            _pendingComponents = new List<AbstractApplicationComponent>();
            _initializedComponents = new List<AbstractApplicationComponent>();

            CreateApplicationComponents();
            RegisterComponentEvents();

            // Runs for the life of the application to apply pause and game speed to Time.timeScale
            // at the end of every frame.
            RunAsync(LatestUpdate());
        }

        protected virtual bool IsDebugMode() {
            return false;
        }

        public virtual DebugLevel GetDebugLevel() {
            return DebugLevel.None;
        }

        /// <summary>
        /// Any debug level other than None counts as deluxe; otherwise the deluxe content directory
        /// must exist on disk.
        /// </summary>
        public virtual bool IsDeluxeEdition() {
            if(GetDebugLevel() != DebugLevel.None) return true;
            return Directory.Exists(PathUtil.GetDeluxeContentPath());
        }

        /// <summary>
        /// Creation order decides the order of _components and so of updates and broadcasts, but
        /// not the order of Init, which MayInitialize controls. The IAP manager is looked up in the
        /// loaded scene instead of created, so it is in no component list, gets no broadcasts and
        /// takes no part in init tracking; when found it is kept across scene loads, when missing
        /// only an error is logged.
        /// </summary>
        protected virtual void CreateApplicationComponents() {
            OBBManager = CreateComponent<OBBManager>();
            FileSystem = CreateComponent<FileSystem>();
            Config = CreateComponent<Config>();
            ChapterLoader = CreateComponent<ChapterLoader>();
            QualityManager = CreateComponent<QualityManager>();
            ResourceManager = CreateComponent<ResourceManager>();
            SavegameManager = CreateComponent<SavegameManager>();
            Achievements = CreateComponent<AchievementManager>();
            Picking = CreateComponent<Picking>();
            InputManager = CreateComponent<InputManager>();
            SceneManager = CreateComponent<SceneManager>();
            CameraManager = CreateComponent<CameraManager>();
            EffectManager = CreateComponent<EffectManager>();
            FilterManager = CreateComponent<FilterManager>();
            SoundManager = CreateComponent<SoundManager>();
            Network = CreateComponent<NetworkManager>();
            Party = CreateComponent<PartyManager>();
            Notifications = CreateComponent<NotificationManager>();
            AppRater = CreateComponent<AppRater>();

            InAppPurchases = UnityEngine.Object.FindObjectOfType<AbstractIAPManager>();
            if(InAppPurchases == null)
                Debug.LogError("did not find IAPManager in scene");
            else
                UnityEngine.Object.DontDestroyOnLoad(InAppPurchases);
            SystemEvents = CreateComponent<SystemEventManager>();
            VideoPlayer = CreateComponent<AbstractVideoPlayer>();
            BonusMaterialManager = CreateComponent<BonusMaterialManager>();
            GuiElementFactory = CreateComponent<GuiElementFactory>();
            GuiSystem = CreateComponent<GuiSystem>();
            InGameViewManager = CreateComponent<InGameViewManager>();
            BookMenuViewManager = CreateComponent<BookMenuViewManager>();

            Cursor = CreateComponent<MouseCursor>();

            SplashScreenView = CreateComponent<SplashScreenView>();
            LoadingScreenView = CreateComponent<LoadingScreenView>();
            BusyView = CreateComponent<BusyView>();
            Minigames = CreateComponent<MinigameManager>();
            AvatarView = CreateComponent<AvatarView>();
            BookView = CreateComponent<BookMenuView>();
            StartScreenView = CreateComponent<StartScreenView>();
            NotificationView = CreateComponent<NotificationView>();
            CreditsView = CreateComponent<CreditsView>();
            ControllerPickingView = CreateComponent<ControllerPickingView>();
            TouchPickingView = CreateComponent<TouchPickingView>();
        }

        protected virtual void AppPostInit() {

        }

        /// <summary>
        /// Receives messages from the core library and prefixes them with [CORE] plus the current
        /// time in long time format and four digits of fractions of a second; Error and Waning map
        /// to Unity's error and warning logs, every other level to a plain log.
        /// </summary>
        private void CoreLog(GameCoreLogger.CoreLogLevel level, string msg) {
            string logMsg = string.Format("[CORE][{0:T} {0:ffff}] {1}",
                                          DateTime.Now,
                                          msg);
            switch(level) {
                case GameCoreLogger.CoreLogLevel.Error:
                    Debug.LogError(logMsg);
                    return;
                case GameCoreLogger.CoreLogLevel.Waning:
                    Debug.LogWarning(logMsg);
                    return;
                default:
                    Debug.Log(logMsg);
                    return;
            }
        }

        /// <summary>
        /// Registers the new component both in the full list and as not yet initialized, so
        /// ActivateComponents will pick it up.
        /// </summary>
        protected virtual T CreateComponent<T>() where T : AbstractApplicationComponent {
            var component = InstantiateComponent<T>();
            _components.Add(component);
            _unititializedComponents.Add(component);
            return component;
        }

        /// <summary>
        /// Activator passes this application as the only constructor argument, so each component
        /// type needs a public constructor that accepts it; subclasses can override to supply other
        /// instances.
        /// </summary>
        protected virtual T InstantiateComponent<T>() where T : AbstractApplicationComponent {
            var component = Activator.CreateInstance(typeof(T), this) as T;
            return component;
        }

        /// <summary>
        /// Forwards Config, SceneManager and CameraManager events to all components through the
        /// Raise methods below.
        /// </summary>
        private void RegisterComponentEvents() {
            Config.ConfigChanged += (oldConfig, newConfig) => RaiseConfigChanged(oldConfig, newConfig);

            SceneManager.SceneChangeRequested += (request, action) => RaiseSceneChangeRequested(request, action);
            SceneManager.SceneChange += (request) => RaiseSceneChange(request);
            SceneManager.SceneChanged += (request) => RaiseSceneChanged(request);
            SceneManager.SceneChangeComplete += (request, action) => RaiseSceneChangeComplete(request, action);

            CameraManager.ShotChanged += (camera) => RaiseShotChanged(camera);
        }

        /// <summary>
        /// Setting the current state again does nothing and raises no event. Main and in-game menus
        /// let the device use its own sleep setting; all other states keep the screen awake. The
        /// field is updated before components are notified, so handlers reading ApplicationState
        /// already see the new state.
        /// </summary>
        public virtual void SetApplicationState(ApplicationState state) {
            if(state == _currentApplicationState) return;

            ApplicationState oldState = _currentApplicationState;

            Debug.Log("Set ApplicationState: " + oldState + " -> " + state);

            if(state == ApplicationState.IngameMenu || state == ApplicationState.MainMenu) {
                UnityEngine.Screen.sleepTimeout = SleepTimeout.SystemSetting;
            } else {
                UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }

            _currentApplicationState = state;
            RaiseApplicationStateChanged(oldState, _currentApplicationState);
        }

        public bool Paused {
            get { return _paused != PauseOperations.None; }
        }

        /// <summary>
        /// Reasons combine as bit flags and sound is paused only on the step from no reasons to
        /// some. Example: Pause(A) pauses sound and sets A; Pause(B) only adds B; UnPause(A) leaves
        /// B, so the game stays paused; UnPause(B) clears the last bit and resumes sound.
        /// Time.timeScale follows at the next end of frame through LatestUpdate.
        /// </summary>
        public virtual void Pause(PauseOperations reason) {
            // None adds no bit, so it is ignored rather than pausing sound.
            if(reason == PauseOperations.None) return;

            if(_paused == PauseOperations.None)
                SoundManager.Pause();

            _paused |= reason;
        }

        /// <summary>
        /// Clears only the given bits; sound resumes whenever no bits remain afterwards, including
        /// when none were set before the call.
        /// </summary>
        public virtual void UnPause(PauseOperations reason) {
            _paused = _paused & ~reason;

            if(_paused != PauseOperations.None) return;

            SoundManager.UnPause();
        }

        /// <summary>
        /// Resolves the name through ChapterLoader and starts it like the overload below.
        /// </summary>
        public void StartEpisode(string episodeName) {
            EpisodeInfo info = ChapterLoader.GetEpisodeInfo(episodeName);

            StartEpisode(info);
        }

        /// <summary>
        /// Starts the first chapter at that chapter's start scene with no saved state, so StartGame
        /// builds a fresh game; a null episode or one without chapters is ignored.
        /// </summary>
        public void StartEpisode(EpisodeInfo episode) {
            if(episode != null && episode.Chapters.Length > 0) {
                string targetScene = episode.Chapters[0].StartScene;
                StartChapter(episode.Id, episode.Chapters[0].ChapterName , null, targetScene);
            }
        }

        /// <summary>
        /// Runs StartChapterAsync as a coroutine without waiting; gamestate is a savegame to
        /// resume, targetScene overrides the scene taken from it, and globals carries global state
        /// over from a previous chapter.
        /// </summary>
        public void StartChapter(string episode, string chapter, GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
            Debug.Log("StartChapter('" + episode + "', '" + chapter + "', '" + (gamestate != null) + "', '" + targetScene + "')");
            RunAsync(StartChapterAsync(episode, chapter, gamestate, targetScene, globals));
        }

        /// <summary>
        /// Does nothing unless both an episode and a chapter are loaded. It moves to the next
        /// chapter of the same episode; after an episode's last chapter it unlocks and autosaves
        /// the episode named as next and starts that episode's first chapter. Global state is
        /// exported from the current context and passed along, so it survives the switch, while the
        /// per-chapter game state starts fresh.
        /// </summary>
        public virtual void ChapterComplete() {
            if(ChapterLoader.LoadedEpisode == null) return;
            if(ChapterLoader.LoadedChapter == null) return;
            
            this.Achievements.ChapterComplete(GetCurrentChapterName());

            var current = ChapterLoader.LoadedEpisode;
            string nextEpisodeName = current.Id;
            ChapterInfo nextChapter;

            if(!current.TryGetNextChapter(GetCurrentChapterName(), out nextChapter)) {
                nextEpisodeName = current.NextEpisode;
                if(!string.IsNullOrEmpty(nextEpisodeName)) {
                    this.Config.UnlockEpisode(nextEpisodeName);
                    this.SavegameManager.EpisodeAutosave(nextEpisodeName);
                    EpisodeInfo next = ChapterLoader.GetEpisodeInfo(nextEpisodeName);
                    if(next != null)
                        nextChapter = next.Chapters[0];
                }
            }

            // With no next chapter found, the PostChapterComplete hook decides what happens; by
            // default the game stops to the main menu.
            if(nextChapter != null) {
                string targetScene = nextChapter.StartScene;
                GlobalState state = GameContext.GlobalSystem.ExportState();

                this.StartChapter(nextEpisodeName, nextChapter.ChapterName, null, targetScene, state);
            } else {
                PostChapterComplete();
            }
        }

        /// <summary>
        /// Stops the game and unloads the episode, ending in the main menu.
        /// </summary>
        protected virtual void PostChapterComplete() {
            this.RunAsync(this.AsyncStopGame(true, ApplicationState.MainMenu));
        }

        /// <summary>
        /// The state switches to Loading before anything else. A running game is stopped first,
        /// unloading the episode only when a different episode is requested, with its quit scene
        /// change going to "empty" instead of "start"; passing Loading as target keeps
        /// AsyncStopGame from leaving the loading state.
        /// </summary>
        public IEnumerator StartChapterAsync(string episode, string chapter, GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
            Debug.Log("StartChapterAsync('" + episode + "', '" + chapter + "', '" + (gamestate != null) + "', '" + targetScene + "')");
           
            LoadingScreenView.SetTargetedChapter(chapter);
            BusyView.SetTargetedChapter(chapter);

            SetApplicationState(ApplicationState.Loading);

            if(_currentContext != null) {
                yield return RunAsync(AsyncStopGame(GetCurrentEpisodeName() != episode, ApplicationState.Loading, "empty"));
            }

            // Subclasses may refuse an episode through EnsureEpisode, which aborts to the main
            // menu. After loading, the chapter is checked by name; a missing or different chapter
            // also aborts.
            if(EnsureEpisode(episode)) {
                yield return RunAsync(ChapterLoader.LoadChapterAsync(episode, chapter));
                if(ChapterLoader.LoadedChapter == null || ChapterLoader.LoadedChapter.ChapterName != chapter) {
                    AbortStart();
                    yield break;
                }
                    
                // Resources are set for the chapter before StartGame, which starts the asset
                // pools.
                yield return RunAsync(ResourceManager.SetChapterAsync(episode, chapter));

                yield return RunAsync(StartGame(gamestate, targetScene, globals));
                // Gets true when a savegame was resumed; the default only switches to Ingame.
                PostStartChapterAsync(gamestate != null, chapter);
            } else {
                AbortStart();
            }

            // Reached on the normal path and after an EnsureEpisode refusal.
            BusyView.Hide(BusyView.Cause.LoadingChapter);
        }

        /// <summary>
        /// Returns to the main menu and unloads the episode.
        /// </summary>
        private void AbortStart() {
            StopGame(true, ApplicationState.MainMenu);
        }

        /// <summary>
        /// Hook for subclasses to check or prepare an episode before loading; the base accepts
        /// every episode.
        /// </summary>
        public virtual bool EnsureEpisode(string episode) {
            return true;
        }

        protected virtual void PostStartChapterAsync(bool isLoad, string chapter) {
            SetApplicationState(ApplicationState.Ingame);
        }

        /// <summary>
        /// Throws when no chapter is loaded, so StartChapterAsync must load one first. The new
        /// context and control are created and filled before the old ones are destroyed, and
        /// components get both pairs in one GameContextChanged call so they can move from one to
        /// the other. Systems start in a fixed order, then the data binding, then the asset pools,
        /// and the scene change comes last.
        /// </summary>
        private IEnumerator StartGame(GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
            if(ChapterLoader.LoadedChapter == null)
                throw new Exception("No Chapter loaded!");

            GameContext oldContext = _currentContext;
            UnityGameControl oldControl = _currentControl;
            _currentContext = new UnityGameContext(this);
            _currentControl = new UnityGameControl(this, _currentContext);

            ManualSpanPoint manualSpawnPoint = null;
            bool isFreshGame = false;

            // A savegame is copied through GameState.Create with the loaded chapter's data
            // binding. If the current character node holds both position and rotation, they become
            // a manual spawn point and are removed from the node; the spawn point is used only
            // when no targetScene is given.
            if(gamestate != null) {
                gamestate = GameState.Create(gamestate, ChapterLoader.LoadedChapter.DataBinding);
                XmlElement characterState = gamestate.GetCurrentCharacterNode();
                if(characterState != null && characterState.HasAttribute("position") && characterState.HasAttribute("rotation")) {
                    manualSpawnPoint = new ManualSpanPoint(characterState);

                    characterState.RemoveAttribute("position");
                    characterState.RemoveAttribute("rotation");
                }

            }


            // Without a savegame the chapter's default state is used and the game counts as fresh,
            // which later loads the default quest data.
            if(gamestate == null) {
                gamestate = GameState.Create(ChapterLoader.LoadedChapter.DefaultGameState, ChapterLoader.LoadedChapter.DataBinding);
                gamestate.SetCurrentSceneId("");
                isFreshGame = true;
            }

            gamestate.UpdateDataBinding();
            gamestate.CleanUp();

            _currentContext.GameState = gamestate;

            // The pool manager and the chapter's exported functions are pointed at the new state
            // and context before components are told about the change.
            PoolManager.Instance.CurrentGameState = gamestate;
            ChapterLoader.LoadedChapter.ExportedFunctions.SetGameContext(_currentContext);

            // Old objects are destroyed only after every component has been notified, so handlers
            // can still use them.
            RaiseGameContextChanged(oldContext, _currentContext, oldControl, _currentControl);
            if(oldContext != null) {
                oldContext.Destroy();
            }
            if(oldControl != null) {
                oldControl.Destroy();
            }
            oldContext = null;
            oldControl = null;

            _currentContext.SequencePlayer.Reset();

            _currentContext.QuestSystem.Start(_currentContext);
            if(isFreshGame)
                _currentContext.QuestSystem.InitDefaultData(ChapterLoader.LoadedChapter.DefaultQuestState);

            _currentContext.GlobalSystem.Start(globals);

            _currentContext.Inventory.Start();

            _currentContext.Party.Start();

            // Runs after Party.Start; the avatar and the inventory then take the context's current
            // character.
            _currentContext.Avatar.Character = _currentContext.CurrentCharacter;

            _currentContext.Inventory.CurrentCharacter = _currentContext.CurrentCharacter.Id;

            if(ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("systems started");

            ChapterLoader.LoadedChapter.DataBinding.Start();

            if(ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("binding started");

            var timer = new Stopwatch();
            timer.Start();

            // The pool loader is stepped directly with MoveNext rather than as a coroutine, so
            // several steps run in one frame until the FrameLoadDuration budget is spent. Example
            // with the default 33 ms and steps of 10 ms: after the fourth step 40 ms have passed,
            // more than 33, so the loop yields one frame, optionally collects garbage and yields
            // again, and restarts the timer.
            var assetLoader = ChapterLoader.LoadedChapter.Pools.AsyncStartAssets(_currentContext, null);
            while(assetLoader.MoveNext()) {
                if(timer.ElapsedMilliseconds > FrameLoadDuration) {
                    yield return null;
                    if(ForceGarbageCollector) {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        yield return null;
                    }
                    timer.Reset();
                    timer.Start();
                }
            }

            // This collection runs whether or not ForceGarbageCollector is set.
            MemoryUtil.ForceGarbageCollection("assets started");

            // An explicit targetScene starts at its "default" shot without a spawn point;
            // otherwise scene, shot and any saved position come from the game state.
            if(targetScene != null) {
                yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildGameStartedSceneChange(targetScene, "default", null)));
            } else {
                yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildGameStartedSceneChange(gamestate.GetCurrentSceneId(), gamestate.GetCurrentShot(), manualSpawnPoint)));
            }
        }

        /// <summary>
        /// Does nothing when no game runs. Systems are stopped and the data binding cleared before
        /// the chapter's binding and asset pools stop and the chapter, and optionally the episode,
        /// is unloaded. Components are then told the context is now null while the old context and
        /// control still exist, and only then are those destroyed.
        /// </summary>
        public void UnloadGame(bool unloadEpisode) {
            if(_currentContext == null) return;

            _currentContext.Avatar.Reset();

            _currentContext.QuestSystem.Stop();
            _currentContext.Inventory.Stop();
            _currentContext.Party.Stop();
            _currentContext.SequencePlayer.Stop();
            _currentContext.DialogSystem.Stop();
            _currentContext.MinigameSystem.Stop();

            _currentContext.GameState.ClearDataBinding();

            ChapterLoader.LoadedChapter.DataBinding.Stop();
            ChapterLoader.LoadedChapter.Pools.StopAssets();

            ChapterLoader.UnloadChapter();
            if(unloadEpisode) {
                ChapterLoader.UnloadEpisode();
            }

            // destroy the game context and the control
            GameContext oldContext = _currentContext;
            UnityGameControl oldControl = _currentControl;
            _currentContext = null;
            _currentControl = null;

            // notify all components about the new context
            RaiseGameContextChanged(oldContext, _currentContext, oldControl, _currentControl);

            if(oldContext != null) oldContext.Destroy();
            if(oldControl != null) oldControl.Destroy();

            Debug.Log("Game Stopped!");

            if(ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("game stopped");
        }

        /// <summary>
        /// Runs AsyncStopGame without waiting, with its quit scene change going to "start".
        /// </summary>
        public void StopGame(bool unloadEpisode, ApplicationState targetedState = ApplicationState.MainMenu) {
            RunAsync(AsyncStopGame(unloadEpisode, targetedState, "start"));
        }

        /// <summary>
        /// Sequences and dialogs are stopped first, before the scene change. Outside the editor the
        /// scene is switched to targetScene before unloading; in the editor that step is skipped.
        /// The final state is set only if it differs from the current one.
        /// </summary>
        protected IEnumerator AsyncStopGame(bool unloadEpisode, ApplicationState state, string targetScene = "start") {
            SetApplicationState(ApplicationState.Loading);

            if(_currentContext != null) {
                _currentContext.SequencePlayer.Stop();
                _currentContext.DialogSystem.Stop();
            }

            if(!Application.isEditor) {
                Debug.Log("change level ...");
                yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildQuitGameChange(targetScene)));
                Debug.Log("... level changed!");
            }

            Debug.Log("unloading bundles ...");
            UnloadGame(unloadEpisode);
            Debug.Log("... undles unloaded!");

            if(ApplicationState != state) {
                SetApplicationState(state);
            }
        }

        #region Resolution

        /// <summary>
        /// Resolution last applied and reported to components.
        /// </summary>
        protected Resolution _currentResolution;

        public Resolution CurrentResolution {
            get {
                return _currentResolution;
            }
        }

        /// <summary>
        /// Requested resolution; SetNewResolution applies it in late update whenever it differs
        /// from _currentResolution.
        /// </summary>
        protected Resolution _newResolution;

        /// <summary>
        /// Set after Screen.SetResolution so the next OnLateUpdate reads the real screen size and
        /// raises the change event.
        /// </summary>
        private bool _raiseScreenResolutionChange = false;

        /// <summary>
        /// Writes Screen.fullScreen only when the value changes.
        /// </summary>
        public void SetFullscreen(bool fullscreen) {
            if(Screen.fullScreen != fullscreen)
                Screen.fullScreen = fullscreen;
        }

        /// <summary>
        /// Only records the request; the screen changes during OnLateUpdate.
        /// </summary>
        public void SetResolution(Resolution resolution) {
            if(!_newResolution.Equals(resolution))
                _newResolution = resolution;
        }

        /// <summary>
        /// Picks the first entry of Screen.resolutions with exactly this width and height, whatever
        /// its refresh rate; with no match Array.Find returns the default Resolution value.
        /// </summary>
        protected Resolution GetResolution(int width, int height) {
            return Array.Find(
                    Screen.resolutions,
                    resolution => resolution.width == width && resolution.height == height
                );
        }

        #endregion

        public virtual void Shutdown() {
            Debug.Log("GAME SHUTDOWN!");
            Application.Quit();
        }

        /// <summary>
        /// Restarts the init timer and runs the first activation round; further rounds follow from
        /// ComponentInitialized.
        /// </summary>
        public virtual void InitializeComponents() {
            _initTimer.Reset();
            _initTimer.Start();
            ActivateComponents();
        }

        /// <summary>
        /// Takes every uninitialized component whose MayInitialize now allows it, moves it to
        /// pending and only then calls Init. Because the move happens before Init, a component that
        /// reports completion from inside Init is already in the pending list when
        /// ComponentInitialized looks for it; FindAll returns a separate list, so removals from
        /// _unititializedComponents do not disturb the iteration.
        /// </summary>
        protected void ActivateComponents() {
            List<AbstractApplicationComponent> activated =
                _unititializedComponents.FindAll(
                    comp => comp.MayInitialize()
                );

            _pendingComponents.AddRange(activated);

            activated.ForEach(comp => _unititializedComponents.Remove(comp));
            activated.ForEach(comp => {
                Debug.Log("[i] " + comp.ToString());
                comp.Init();
            });
        }

        /// <summary>
        /// Calls for components that are not pending change nothing apart from the log line, so
        /// duplicate reports have no effect. Each completion triggers another activation round,
        /// since it may satisfy another component's MayInitialize. Example: if B may only
        /// initialize after A, round one starts A; A's report moves it to initialized and round two
        /// starts B; B's report leaves both lists empty and marks the application initialized.
        /// </summary>
        public virtual void ComponentInitialized(AbstractApplicationComponent component) {
            if(_pendingComponents.Contains(component)) {
                _pendingComponents.Remove(component);
                _initializedComponents.Add(component);
                ActivateComponents();

                if(_pendingComponents.Count == 0 &&
                    _unititializedComponents.Count == 0 &&
                    !_initialized) {
                    SetApplicationInitialized();
                }
            }

            Debug.Log(
                "pending: " + ListToString(_pendingComponents) +
                "\nuninitialized: " + ListToString(_unititializedComponents)
            );
        }

        /// <summary>
        /// Formats a list as its count followed by each component's ToString and a semicolon, or
        /// "none" when empty.
        /// </summary>
        private string ListToString(List<AbstractApplicationComponent> comps) {
            if(comps.Count == 0) {
                return "none";
            }

            var result = "[" + comps.Count + "] ";
            comps.ForEach(comp => result = result + comp.ToString() + "; ");

            return result;
        }

        /// <summary>
        /// Order: timer stop and flag first, then PostInit handlers, the AppPostInit hook and the
        /// static AppInitComplete event; an asset bundle animation resource provider is installed
        /// afterwards only if none was set during those steps.
        /// </summary>
        protected void SetApplicationInitialized() {
            _initTimer.Stop();
            Debug.Log("Application " + GetType() + " Inizialized in " + _initTimer.ElapsedMilliseconds + " ms");
            _initialized = true;
            PostInitComponents();
            AppPostInit();

            RaiseAppInitComplete();

            if(!ResourceManager.HasAnimationResourceProvider) {
                ResourceManager.SetAnimationResourceProvider(new AssetBundleAnimationResourceProvider());
            }
        }

        /// <summary>
        /// Runs handlers one at a time so an exception in one is logged with its target type and
        /// the rest still run.
        /// </summary>
        public void PostInitComponents() {
            ApplicationEventHandler handler;
            foreach(var action in PostInit.GetInvocationList()) {
                handler = (ApplicationEventHandler)action;
                try {
                    handler();
                } catch(Exception e) {
                    Debug.LogError(String.Format("error during post init of '{0}': {1}\n{2}", handler.Target.GetType(), e.Message, e.StackTrace));
                }
            }
        }

        /// <summary>
        /// Does nothing before initialization. Each component updates in its own try/catch.
        /// Sequences advance only in the Ingame state, in whole milliseconds: a deltaTime of 0.0166
        /// s becomes 16 ms. Time.deltaTime is scaled by Time.timeScale, which LatestUpdate sets to
        /// 0 while paused.
        /// </summary>
        public virtual void OnUpdate() {
            if(Initialized) {
                for(int i = 0; i < _components.Count; i++) {
                    try {
                        _components[i].OnUpdate();
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }

                if(_currentContext != null) {
                    if(_currentApplicationState == ApplicationState.Ingame)
                        _currentContext.SequencePlayer.Update((int)(1000.0f * Time.deltaTime));

                    // Delayed events advance only in game while the control allows interaction;
                    // completed ones are collected first and then sent to the logic of the asset
                    // with the receiver id, skipping receivers that are missing or have no logic.
                    List<DelayedEvent> completedEvents = new List<DelayedEvent>();

                    if(_currentContext.GameState != null && _currentApplicationState == ApplicationState.Ingame && GameControl.MayInteract(BlockOperations.None))
                        _currentContext.GameState.UpdateDelayedEvents(Time.deltaTime, completedEvents);

                    Asset receiver;
                    foreach(var evt in completedEvents) {
                        receiver = PoolManager.Instance.GetAssetById(evt.ReceiverId);
                        if(receiver != null && receiver.GetLogic() != null)
                            _currentContext.SendToLogic(receiver.GetLogic(), evt.Eventstring, evt.Eventdata, 0);
                    }
                }

            }
        }

        /// <summary>
        /// Runs even before initialization. A pending resolution change is reported first using the
        /// actual screen size, and both current and requested resolution take the matching entry so
        /// SetNewResolution does not apply it again. After the components' late updates,
        /// SetNewResolution applies any new request, whose event then follows in the next late
        /// update.
        /// </summary>
        public void OnLateUpdate() {
            if(_raiseScreenResolutionChange) {
                Resolution oldResolution = _currentResolution;
                _currentResolution = _newResolution = GetResolution(Screen.width, Screen.height);
                RaiseScreenResolutionChange(oldResolution, _currentResolution);
                _raiseScreenResolutionChange = false;
            }

            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnLateUpdate();
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }

            SetNewResolution();
        }

        /// <summary>
        /// Loops at the end of every frame for as long as the application runs, so pause and
        /// GameSpeed changes take effect from the next frame.
        /// </summary>
        private IEnumerator LatestUpdate() {
            while(true) {
                yield return new WaitForEndOfFrame();
                UnityEngine.Time.timeScale = Paused ? 0 : GameSpeed;
            }
        }

        /// <summary>
        /// Debug keys are drawn only at the Development debug level.
        /// </summary>
        public void OnGui() {
            if(GetDebugLevel() == DebugLevel.Development)
                DebugKeys.OnGUI(this);
        }

        /// <summary>
        /// Fullscreen comes from the current config.
        /// </summary>
        private void SetNewResolution() {
            if(!_currentResolution.Equals(_newResolution)) {
                Screen.SetResolution(_newResolution.width, _newResolution.height, Config.Data.Fullscreen);
                _raiseScreenResolutionChange = true;
            }
        }

        /// <summary>
        /// Forwarded to components only after initialization.
        /// </summary>
        public virtual void OnApplicationPause(bool paused) {
            if(Initialized) {
                for(int i = 0; i < _components.Count; i++) {
                    try {
                        _components[i].OnApplicationPause(paused);
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded to every component regardless of initialization, each call in its own
        /// try/catch.
        /// </summary>
        public virtual void OnQuit() {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnQuit();
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Like every Raise method here, calls each component in creation order and logs an
        /// exception without stopping the loop. Afterwards it logs the count that
        /// GameContext.ContextCount reports.
        /// </summary>
        private void RaiseGameContextChanged(GameContext oldContext, GameContext context, UnityGameControl oldControl, UnityGameControl control) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnGameContextChanged(oldContext, context, oldControl, control);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }

            if(ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("game contect changed");

            UnityEngine.Debug.Log("Total Contexts: " + GameContext.ContextCount + " game contexts");
        }

        /// <summary>
        /// Sent by SetApplicationState after the state field already holds the new value.
        /// </summary>
        private void RaiseApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnApplicationStateChanged(oldState, newState);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Raised from OnLateUpdate one frame after Screen.SetResolution was called.
        /// </summary>
        private void RaiseScreenResolutionChange(Resolution oldResotion, Resolution newResolution) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnScreenResolutionChanged(oldResotion, newResolution);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Public, unlike the other broadcasts, and wired to Config.ConfigChanged in
        /// RegisterComponentEvents.
        /// </summary>
        public void RaiseConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnConfigChanged(oldConfig, newConfig);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void RaiseSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnSceneChangeRequested(request, actions);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void RaiseSceneChange(SceneChangeRequest request) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnSceneChange(request);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void RaiseSceneChanged(SceneChangeRequest request) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnSceneChanged(request);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void RaiseSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnSceneChangeComplete(request, actions);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void RaiseShotChanged(SceneCamera newShot) {
            for(int i = 0; i < _components.Count; i++) {
                try {
                    _components[i].OnShotChanged(newShot);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        #region Convenience Methods

        /// <summary>
        /// All coroutines of this class run on the ApplicationScript of the persistent generated
        /// object, so they survive scene loads; the returned Coroutine can be yielded to wait for
        /// completion, as StartChapterAsync does.
        /// </summary>
        public Coroutine RunAsync(IEnumerator operation) {
            return _applicationScript.RunAsync(operation);
        }

        public string GetGameName() {
            return GAME_NAME;
        }

        /// <summary>
        /// Reads the version file under the data path once and caches its text; without the file
        /// the version is "UNDEFINED".
        /// </summary>
        public virtual string GetGameVersion() {
            if(_version == null) {
                var versionFile = PathUtil.CombinePath(PathUtil.GetDataPath(), "version");
                if(File.Exists(versionFile))
                    _version = File.ReadAllText(versionFile);
                else
                    _version = "UNDEFINED";
            }
            return _version;
        }

        /// <summary>
        /// Null when no episode is loaded.
        /// </summary>
        public string GetCurrentEpisodeName() {
            if(ChapterLoader.LoadedEpisode != null)
                return ChapterLoader.LoadedEpisode.Id;
            return null;
        }

        public string GetCurrentChapterName() {
            if(ChapterLoader.LoadedChapter != null) {
                return ChapterLoader.LoadedChapter.ChapterName;
            }

            return null;
        }

        /// <summary>
        /// The editor treats every chapter as available. Otherwise the episode must be known, its
        /// status must be Installing or an earlier EpisodeStatus value, and one of its chapters
        /// must match the name exactly.
        /// </summary>
        public virtual bool IsChapterAvailable(string episodeName, string chapter) {
            if(Application.isEditor) {
                return true;
            }
                
            EpisodeInfo info = ChapterLoader.GetEpisodeInfo(episodeName);
            if(info != null && info.Status <= EpisodeStatus.Installing)
                return Array.Exists(
                    info.Chapters,
                    chapterInfo => chapterInfo.ChapterName == chapter
                );
            return false;
        }

        /// <summary>
        /// Needs a loaded chapter; global picks the chapter's GlobalLoader, otherwise its own
        /// ChapterLoader.
        /// </summary>
        public AbstractAssetLoader GetFileLoader(bool global) {
            if(global)
                return ChapterLoader.LoadedChapter.GlobalLoader;
            return ChapterLoader.LoadedChapter.ChapterLoader;
        }

        #endregion

        #region Component

        /// <summary>
        /// Searches the object and then each parent up the hierarchy, returning the nearest match
        /// or null at the root.
        /// </summary>
        public T FindComponent<T>(GameObject go) where T : MonoBehaviour {
            T component = go.GetComponent<T>();

            if(component != null) {
                return component;
            }

            if(go.transform.parent != null)
                return FindComponent<T>(go.transform.parent.gameObject);

            return null;
        }

        #endregion

        #region Data-Paths

        /// <summary>
        /// In the editor this is three folders above Application.dataPath and is recomputed on
        /// every call. In a player the root is the folder above Application.dataPath, one level
        /// higher on macOS where dataPath lies inside the app bundle's Contents folder; Data, data,
        /// ../Data and ../data are tried in that order and the first existing one is cached. With
        /// none found, the streaming assets path is used and cached.
        /// </summary>
        public virtual string GetDataPath() {
            if(Application.isEditor)
                return PathUtil.CombinePath(Application.dataPath, "..", "..", "..");

            if(_dataPath == null) {
                string root = PathUtil.CombinePath(Application.dataPath, "..");
                if(Application.platform == RuntimePlatform.OSXPlayer) {
                    root = PathUtil.CombinePath(root, "..");
                }

                if(!CheckAndSetDataPath(PathUtil.CombinePath(root, "Data")))
                    if(!CheckAndSetDataPath(PathUtil.CombinePath(root, "data")))
                        if(!CheckAndSetDataPath(PathUtil.CombinePath(root, "..", "Data")))
                            CheckAndSetDataPath(PathUtil.CombinePath(root, "..", "data"));

                if(_dataPath == null) {
                    _dataPath = UnityEngine.Application.streamingAssetsPath;
                }
            }

            return _dataPath;
        }

        /// <summary>
        /// Packed and unpacked data share one location unless a subclass overrides this.
        /// </summary>
        public virtual string GetPackedDataPath(bool mainPackage) {
            return GetDataPath();
        }

        /// <summary>
        /// Stores the path in _dataPath as a side effect when the directory exists; logs either
        /// outcome.
        /// </summary>
        private bool CheckAndSetDataPath(string possiblePath) {
            if(Directory.Exists(possiblePath)) {
                _dataPath = possiblePath;
                Debug.Log("Loading GameData from '" + possiblePath + "'");
                return true;
            } else {
                Debug.LogWarning("GameData not found at '" + possiblePath + "'");
                return false;
            }
        }

        /// <summary>
        /// In the editor every episode shares the data root; players use a folder named after the
        /// episode.
        /// </summary>
        public virtual string GetEpisodeDataPath(string episode) {
            if(Application.isEditor)
                return GetDataPath();
            return PathUtil.CombinePath(GetDataPath(), episode);
        }

        public virtual string GetPackedEpisodeDataPath(string episode, bool mainPackage) {
            return PathUtil.CombinePath(GetPackedDataPath(mainPackage), episode);
        }

        #endregion

        /// <summary>
        /// A GAME_NAME folder inside the user's Documents folder.
        /// </summary>
        public virtual string GetUserPath() {
            return PathUtil.CombinePath(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    GAME_NAME
                );
        }
    }
}
