/*
 * Runs an in-game debug overlay that cycles through a list of debug modes and shows frame rate,
 * Mono memory, build and configuration details. `SetApplication` fills the mode list according to
 * the application's debug level, and must run before `Update` or `OnGUI`, which both index that
 * list. The two `SetComponent` overloads pass the camera and scene managers on to every mode, and
 * relay scene-change events to them. `Update` toggles the overlay from the keyboard, a joystick or
 * a two-finger touch, switches modes and updates the active one. `OnGUI` draws the panel while it
 * is enabled, and always draws any timed messages queued by `ShowMessage`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	[AddComponentMenu("GalsaNia/Debug-View")]
	public class DebugView : MonoBehaviour,
	                         IApplicationComponentBehaviour<CameraManager>,
	                         IApplicationComponentBehaviour<SceneManager>
	{
		/// <summary>
		/// Visibility of the overlay; it is toggled only in `Update` and cleared by `Hide`.
		/// </summary>
		private bool _enabled = false;
		public bool Enabled
		{
			get { return _enabled; }
		}

		private AbstractGameApplication _application;
		public AbstractGameApplication Application
		{
			get { return _application; }
		}

	    private Texture2D _bgTexture;
	    private GUIStyle _bgStyle;

		/// <summary>
		/// Panel width in pixels; `IsClipping` also uses it to claim the left strip of the screen.
		/// </summary>
		public int menuWidth = 400;

		/// <summary>
		/// Frame-rate sampling: time and frames accumulate until more than `updateInterval` seconds
		/// have passed, then `lastFps` and the memory figures are refreshed.
		/// </summary>
		private float updateInterval = 0.5f;
		private float accum = 0;
		private float frames = 0;
	    private int lastFps = 0;

		private Vector2 scrollPos = new Vector2(0, 0);

		private int _currentMode = 0;

		private double usedMem;
		private double maxMem;

	    private List<DebugMode> _modes = new List<DebugMode>();
        private SceneManager _sceneManager;
        private CameraManager _cameraManager;

        public void Start()
        {
            Debug.Log("Created debug view");
        }

	    public int LastFps
	    {
	        get { return lastFps; }
	    }

	    /// <summary>
	    /// True only while the overlay is shown and the point lies left of `menuWidth`. For
	    /// example, with the panel shown and a width of 400, x = 399 clips and x = 400 does not.
	    /// </summary>
	    public bool IsClipping(Vector2 pos)
	    {
	        if (_enabled)
	            return pos.x < menuWidth;
            return false;
	    }

	    /// <summary>
	    /// When set, the whole panel is laid out inside this rectangle; otherwise it starts at the
	    /// top-left of the screen.
	    /// </summary>
	    private Rect? viewArea = null;
        public void SetArea(Rect rect)
        {
            viewArea = rect;
        }

		/// <summary>
		/// The version mode is always added, so the list has at least one entry once this has run;
		/// the mode arithmetic in `NextMode` and `PreviousMode` relies on that. Higher debug levels
		/// append further modes after it, and the list order is the cycling order.
		/// </summary>
		public void SetApplication(AbstractGameApplication application) {
			_application = application;

		    var debugLevel = _application.GetDebugLevel();

            _modes.Add(new VersionDebugMode(this));
		    if (debugLevel >= DebugLevel.QA)
		    {
                _modes.Add(new ChapterDebugMode(this));

                _modes.Add(new BenchmarkMode(this));
                _modes.Add(new SequenceDebugMode(this));
                _modes.Add(new SubObjectDebugMode(this));
                _modes.Add(new SavegameDebugMode(this));
                _modes.Add(new ConsolesSavegameDebugMode(this));
                _modes.Add(new LogicMode(this));
            }

		    if (debugLevel >= DebugLevel.Development)
		    {
                _modes.Add(new UnityCameraDebugMode(this));
                _modes.Add(new AutoAnimationMode(this));
                _modes.Add(new SimpleAnimationDebugMode(this));
                _modes.Add(new QualityDebugMode(this));
                _modes.Add(new BenchmarkMode(this));
                _modes.Add(new SceneDebugMode(this));
                _modes.Add(new EffectOverrideDebugMode(this));
                _modes.Add(new GameObjectToggleDebugMode(this));
                _modes.Add(new ApplicationSpeedDebugMode(this));
                _modes.Add(new BenchmarkLoopMode(this));
                _modes.Add(new MotionDebugMode(this));
                _modes.Add(new SfxDebugMode(this));
                _modes.Add(new BackgroundShaderDebugMode(this));
                _modes.Add(new LazyAnimationMode(this));
                _modes.Add(new PostFxDebugMode(this));
                _modes.Add(new QualityTagDebugMode(this));
                _modes.Add(new SafeAreaDebugMode(this));
                _modes.Add(new MemoryDebugMode(this));
            }
		}


		public void Hide() {
			_enabled = false;
		}

	    /// <summary>
	    /// Builds a one-pixel, half-transparent grey texture and a style that uses it the first
	    /// time it is asked for, then reuses both.
	    /// </summary>
	    protected GUIStyle GetBackgroundStyle()
	    {
	        if (_bgTexture == null)
	        {
	            _bgTexture = new Texture2D(1,1);
	            _bgTexture.SetPixel(0,0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
	            _bgTexture.Apply();
	        }

	        if (_bgStyle == null)
	        {
	            _bgStyle = new GUIStyle();
	            _bgStyle.normal.background = _bgTexture;
            }
	        
            return _bgStyle;
	    }

	    #region IApplicationComponentBehaviour

        /// <summary>
        /// Modes are told only when the manager actually changes, so repeated calls with the same
        /// instance do nothing.
        /// </summary>
        public void SetComponent(CameraManager mgr)
	    {
	        if (_cameraManager != mgr)
	        {
	            _cameraManager = mgr;
	            _modes.ForEach(mode => mode.SetComponent(_cameraManager));
	        }
	    }


        public void SetComponent(SceneManager mgr)
        {
            if (_sceneManager != mgr)
            {
                // The event handlers are detached from the old manager before it is replaced, so
                // the overlay stops receiving its scene events.
                if (_sceneManager != null)
                {
                    _sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
                    _sceneManager.SceneChange -= OnSceneChange;
                }

                _sceneManager = mgr;
                _modes.ForEach(mode => mode.SetComponent(_sceneManager));

                if (_sceneManager != null)
                {
                    _sceneManager.SceneChangeComplete += OnSceneChangeComplete;
                    _sceneManager.SceneChange += OnSceneChange;
                }
            }
        }

	    private void OnSceneChange(SceneChangeRequest request)
	    {
	        _modes.ForEach(mode => mode.OnSceneChange(request));
	    }


	    private void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
	    {
	        _modes.ForEach(mode => mode.OnSceneChanged(request));
	    }

	    #endregion IApplicationComponentBehaviour

        public void Update()
	    {
	        UpdateStats();
	        int touchCount = InputProvider.TouchInputProvider.GetTouchCount();
	        // `&&` binds tighter than `||`, so the overlay toggles on Shift+D or on F12. All
	        // toggles are ignored when the debug level is `None`.
	        if (Application.GetDebugLevel() > DebugLevel.None)
	        {

	            if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftShift) ||
	                Input.GetKeyDown(KeyCode.F12))
	                _enabled = !_enabled;

	            if (Input.GetKeyDown(KeyCode.JoystickButton9))
	                _enabled = !_enabled;

	            // The overlay toggles only when the touch count rises to exactly two. Going from 1
	            // to 2 touches toggles it; staying at 2, or dropping from 3 to 2, does not.
	            if (oldTouchCount < touchCount && touchCount == 2)
	                _enabled = !_enabled;
	            oldTouchCount = touchCount;
	        }

	        if (!_enabled)
	            return;
	        
	        if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.JoystickButton4))
	            NextMode();
	        if (Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.JoystickButton5))
	            PreviousMode();
	        
            // Only the selected mode gets its per-frame update, and only while the overlay is
            // shown.
            _modes[_currentMode].Update();
	    }

	    private void NextMode()
	    {
	        // The index wraps forward: with 3 modes, 2 becomes 0.
	        _currentMode = (_currentMode + 1) % _modes.Count;
	    }

        private void PreviousMode()
        {
            // Adding `Count` keeps the left operand non-negative, because C# `%` takes the sign of
            // the dividend. With 3 modes, 0 becomes (0 + 3 - 1) % 3 = 2.
            _currentMode = (_currentMode + _modes.Count - 1) % _modes.Count;
        }


        /// <summary>
        /// Uses the GUI system's delta time when one exists, and Unity's frame delta otherwise. For
        /// example, 31 frames over 0.51 s gives (int)(31 / 0.51) = 60 fps.
        /// </summary>
        private void UpdateStats() {
            if (Application != null && Application.GuiSystem != null)
                accum += Application.GuiSystem.DeltaTime;
            else
                accum += Time.deltaTime;
			++frames;
			if (accum > updateInterval) {
				lastFps = (int)(frames/accum);
				accum = 0;
				frames = 0;
				// Byte counts are divided twice by 1024 to give megabytes.
				usedMem = Profiler.GetMonoUsedSize() / 1024.0 / 1024.0;
				maxMem = Profiler.GetMonoHeapSize() / 1024.0/1024.0;
			}
		}
		
		/// <summary>
		/// Everything between `BeginArea` and `EndArea` is laid out only while the overlay is
		/// enabled. The message list after that is drawn either way.
		/// </summary>
		public void OnGUI() {
            if (_enabled)
            {
                if (viewArea.HasValue)
                    GUILayout.BeginArea(viewArea.Value);

                GUILayout.BeginVertical(GUILayout.Width(menuWidth));
			    GUILayout.BeginVertical(GetBackgroundStyle());
			    GUILayout.Label(GetCurrentScene());
			    GUILayout.Label("FPS: " + lastFps);
				GUILayout.Label("Version: " + _application.GetGameVersion());
			    GUILayout.Label("Graphics quality: " + Application.Config.Data.Quality);
			    GUILayout.Label("Resolution: " + Application.Config.Data.Resolution.width + "x" + Application.Config.Data.Resolution.height);
                GUILayout.Label("SystemLanguage: " + UnityEngine.Application.systemLanguage+"("+(int)UnityEngine.Application.systemLanguage+")");
                if(GUILayout.Button("ReloadSavegameList"))
                {
                    Application.SavegameManager.ReloadSavegameList();
                }
			    
                GUILayout.BeginHorizontal(GetBackgroundStyle());
			    GUILayout.Space(20);
			    if (GUILayout.Button("<", GUILayout.Width(40), GUILayout.Height(40)))
				    PreviousMode();
                GUILayout.Space(20);
			    if (GUILayout.Button(">", GUILayout.Width(40), GUILayout.Height(40)))
				    NextMode();
			    // The arrow buttons change the mode index during GUI handling, so the name and
			    // content shown below already belong to the newly selected mode.
			    GUILayout.Label(_modes[_currentMode].Name);
			    GUILayout.EndHorizontal();
			    GUILayout.Label(_modes[_currentMode].Description);
			    GUILayout.EndVertical();
              
				scrollPos = GUILayout.BeginScrollView(scrollPos);
			    _modes[_currentMode].PrintContent();
				GUILayout.EndScrollView();
				
				GUILayout.EndVertical();
                
                if (viewArea.HasValue)
                    GUILayout.EndArea();
			}

            // Queued messages are stacked at the bottom of a full-screen area, because the
            // flexible space pushes them down.
            if(_messages.Count > 0)
            {
                GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();
                foreach(string s in _messages)
                {
                    GUILayout.Label(s);
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }

        private string GetCurrentScene() {
			return UnityEngine.Application.loadedLevelName;
		}

		private int oldTouchCount = 0;
		private List<string> _messages = new List<string>();

	    /// <summary>
	    /// The message is shown at once and removed after `time` seconds by a coroutine running on
	    /// this component.
	    /// </summary>
	    internal void ShowMessage(string message, float time)
        {
	        _messages.Add(message);
            StartCoroutine(RemoveMessage(message, time));
        }

	    private IEnumerator RemoveMessage(string message, float time)
	    {
	        yield return new WaitForSeconds(time);
            // `Remove` drops the first equal string. If the same text was queued twice, each
            // coroutine removes one copy.
            _messages.Remove(message);
	    }
    }
}
