/*
 * Runs a 3D book model as the menu surface, with views shown as GUI screens on its left and right
 * pages. Application state changes show or hide the book, pause the game and queue zoom, open or
 * close clips. OpenView moves the page containers between four page screens and queues a book
 * clip; the clip's completion callback settles the pages onto the left and right screens. While
 * the book is active, each OnUpdate runs picking, screen updates, rendering, a render-texture
 * check and animation advance, in that order. While any clip is queued, IsBlocking is true, which
 * stops mouse picking and clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.View.Properties;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using System.Reflection;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.PickingHelper;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using Screen = GalsaNia.UnityPlugins.Game.GUI.Screen;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Also serves as the IGuiSystem for its own page screens: each Screen is built with this
    /// instance, and GetFont and Localize below answer for them.
    /// </summary>
    [RequireApplicationComponent(typeof(GuiElementFactory))]
    [RequireApplicationComponent(typeof(CameraManager))]
    [RequireApplicationComponent(typeof(GuiSystem))]
    [RequireApplicationComponent(typeof(ResourceManager))]
    public class BookMenuView : AbstractApplicationComponent, IGuiSystem
    {
        #region Nested
        /// <summary>
        /// Called with the job whose clip has reached its end or was aborted.
        /// </summary>
        private delegate void AnimationDone(AnimationJob job);
        /// <summary>
        /// OpenView only tests for Left; None and Right both take the flip-right branch.
        /// </summary>
        public enum FlipDirection { None, Left, Right }

        /// <summary>
        /// Poses a clip by sampling it directly on the Animation's GameObject rather than playing
        /// it. Progress is therefore driven by whatever delta the caller passes, and time is
        /// clamped to the clip length. The final pose is always sampled, and Done turns true on the
        /// step that reaches the end.
        /// </summary>
        private class AnimationJob
        {
            private Animation _player = null;
            private AnimationClip _clip = null;
            private float _time = 0f;
            private AnimationDone _callback = null;

            public AnimationJob(Animation player, string name, AnimationDone callback)
            {
                _player = player;
                // The clip is resolved once, when the job is built; later sampling uses only the
                // clip and the GameObject.
                _clip = _player[name].clip;
                _callback = callback;
            }

            public AnimationClip Clip { get { return _clip; } }
            /// <summary>
            /// Taken from the clip, so AbortBookAnimation matches on the clip's own name.
            /// </summary>
            public string Name { get { return _clip.name; } }

            /// <summary>
            /// The callback is optional; jobs built with null just finish silently.
            /// </summary>
            public void ExecuteCallback()
            {
                if (_callback != null)
                    _callback(this);
            }

            /// <summary>
            /// Example: clip length 1.0, _time 0.9 and dt 0.25 give min(1.15, 1.0) = 1.0, so this
            /// step samples the last frame and Done becomes true.
            /// </summary>
            public void Progress(float dt)
            {
                _time = Math.Min(_time + dt, _clip.length);
                Sample(_time);
            }

            /// <summary>
            /// Poses at an arbitrary time without touching _time, so it is used to snap to a clip's
            /// start or end.
            /// </summary>
            public void Sample(float time)
            {
                _player.gameObject.SampleAnimation(_clip, time);
            }

            public bool Done { get { return _time >= _clip.length; } }
        }
        #endregion

        /// <summary>
        /// Set as the scene ambient once the in-game menu screenshot is ready; OnBookAnimationDone
        /// restores the value captured in Show.
        /// </summary>
        private static readonly Color INGAME_AMBIENT = new Color(80.0f / 255.0f, 45.0f / 255.0f, 26.0f / 255.0f);
        /// <summary>
        /// Used as a negative X offset so the indicator sits this far left of the element it marks.
        /// </summary>
        private const int INDICATOR_PADDING = 10;

        private GameObject _bookRootGO = null;
        private Transform _bookTf = null;
        private Transform _bookFlipPageTf = null;
        private Transform _bookIngame = null;
        /// <summary>
        /// Set only in the in-game menu state; when null, ViewCam falls back to the camera
        /// manager's current camera.
        /// </summary>
        private Camera _bookCam = null;
        /// <summary>
        /// Guards Show and Hide so that subscriptions and interaction blocking are applied and
        /// undone once each.
        /// </summary>
        private bool _active = false;
        private Screen _pageRootLeft = null;
        private Screen _pageRootRight = null;
        /// <summary>
        /// The front and back screens are updated and rendered only while the flip-page object is
        /// active.
        /// </summary>
        private Screen _pageRootFront = null;
        private Screen _pageRootBack = null;
        private Camera _pageCam = null;
        private GlobalGuiSettings _guiSettings = null;
        private GlobalSpecialMenuBookSettings _bookSettings = null;

        /// <summary>
        /// Raised with the clip name from OnBookAnimationDone, so only for book clips queued by
        /// PlayBookAnimation, either finished or aborted. The zoom clips have other callbacks and
        /// do not raise it.
        /// </summary>
        public EventUtil<EventHandler<ItemEventArgs<string>>> OnAnimationDone = new EventUtil<EventHandler<ItemEventArgs<string>>>();

        /// <summary>
        /// The element currently hovered or selected on either page. PickDrawable and ClearPicking
        /// pair its MouseEnter and MouseLeave calls.
        /// </summary>
        private Drawable _mouseOverElement = null;
        /// <summary>
        /// Any entry here makes IsBlocking true.
        /// </summary>
        private List<AnimationJob> _animations = new List<AnimationJob>();

        /// <summary>
        /// Set when a book clip finishes; the next RenderPages hides the flip page and clears it.
        /// </summary>
        private bool _switchedPages = false;

        /// <summary>
        /// Exists only while the input type is Controller or Touch.
        /// </summary>
        private GuiSprite _indicator = null;

        /// <summary>
        /// Reused for each controller move and cleared before and after each use.
        /// </summary>
        private DirectionalPicking _controllerPickingHelper = new DirectionalPicking();

        public bool Active { get { return _active; } }
        public GlobalSpecialMenuBookSettings Settings { get { return _bookSettings; } }

        private AbstractBookView _currentView = null;
        public AbstractBookView CurrentView { get { return _currentView; } }
        private AbstractBookView _prevView = null;

        /// <summary>
        /// Captured in Show before the in-game menu changes the ambient light.
        /// </summary>
        private Color _previousAmbientLight = Color.white;

        public BookMenuView(AbstractGameApplication app)
            : base(app)
        {

        }

        /// <summary>
        /// Order matters: the settings feed every later step, InitGOsandTfs provides the transforms
        /// the collider and pages use, and the indicator may be parented to the right page screen,
        /// so InitPages must run before it.
        /// </summary>
        public override void Init()
        {
            InitSettings();
            InitGOsandTfs();
            InitMeshCollider();
            InitPages();

            UpdateIndicator(Application.Config.Data.Input);

            base.Init();
        }

        private void InitPages()
        {
            GlobalSpecialMenuBookSettings.Rect leftRect = _bookSettings.PageLeftScreenRect;
            GlobalSpecialMenuBookSettings.Rect rightRect = _bookSettings.PageRightScreenRect;
            GlobalSpecialMenuBookSettings.Rect frontRect = _bookSettings.PageFrontScreenRect;
            GlobalSpecialMenuBookSettings.Rect backRect = _bookSettings.PageBackScreenRect;

            _pageCam = _bookRootGO.camera;

            // Page rects are scaled relative to a 1024-pixel-wide target texture; for example, a
            // 2048-wide texture gives 2.0 and a 512-wide one gives 0.5.
            float scale = _pageCam.targetTexture.width / 1024f;

            // Every screen draws through the same page camera; only its target rect differs.
            _pageRootLeft = new Screen(this, _pageCam);
            _pageRootLeft.SetScreenDimensions(leftRect.Width, leftRect.Height);
            _pageRootLeft.SetTargetRect(leftRect, scale);

            _pageRootRight = new Screen(this, _pageCam);
            _pageRootRight.SetScreenDimensions(rightRect.Width, rightRect.Height);
            _pageRootRight.SetTargetRect(rightRect, scale);

            _pageRootFront = new Screen(this, _pageCam);
            _pageRootFront.SetScreenDimensions(frontRect.Width, frontRect.Height);
            _pageRootFront.SetTargetRect(frontRect, scale);

            _pageRootBack = new Screen(this, _pageCam);
            _pageRootBack.SetScreenDimensions(backRect.Width, backRect.Height);
            _pageRootBack.SetTargetRect(backRect, scale);
        }

        /// <summary>
        /// Poses the book at the end of "open" so the skinned "buchseiten" mesh is in its open
        /// shape. That shape is baked into a static mesh for a MeshCollider, and the pose is then
        /// reset to the clip's start. The collider keeps the open shape for good, and
        /// UpdateSelectedItem reads the texture coordinate of raycast hits on it, which Unity
        /// provides for mesh colliders.
        /// </summary>
        private void InitMeshCollider()
        {
            // sample animation so we get the correct mesh
            Animation anim = _bookTf.GetComponent<Animation>();
            AnimationJob open = new AnimationJob(anim, "open", null);
            open.Sample(open.Clip.length);

            Transform buchseiten = _bookTf.Find("buchseiten");
            Mesh mesh = new Mesh();
            SkinnedMeshRenderer rnd = buchseiten.GetComponent<SkinnedMeshRenderer>();
            rnd.BakeMesh(mesh);

            MeshCollider coll = buchseiten.gameObject.AddComponent<MeshCollider>();
            coll.sharedMesh = mesh;

            // Returns the book to the first frame of "open", the closed pose.
            open.Sample(0.0f);
        }

        private void InitGOsandTfs()
        {
            GameObject prefab = Application.ResourceManager.GetPrefab("GUI/Special_Menu_Book");

            // The instance is kept under the application's generated object.
            _bookRootGO = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            _bookRootGO.transform.parent = Application.GeneratedGameObject.transform;

            _bookTf = _bookRootGO.transform.FindChild("Book");
            _bookFlipPageTf = _bookTf.Find("Blaetterseite_LP");

            _bookIngame = _bookRootGO.transform.FindChild("IngameView");

            // The flip page stays hidden until OpenView flips between two views.
            _bookFlipPageTf.gameObject.SetActive(false);
            var scene = _bookRootGO.transform.FindChild("IngameView");
            var cam = scene.FindChild("Camera");
            // Hands the effect manager to the image effects on the in-game scene's camera.
            cam.GetComponent<ImageEffects>().SetComponent(Application.EffectManager);
        }

        private void InitSettings()
        {
            _guiSettings = Application.ResourceManager.GetResource<GlobalGuiSettings>("GUI/Settings");
            _bookSettings = Application.ResourceManager.GetResource<GlobalSpecialMenuBookSettings>("GUI/SpecialBookMenuView/Settings");
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            if (newState == ApplicationState.Start)
            {
                // Snaps the book to the first frame of "open" before showing it, so the start
                // screen begins closed.
                Animation anim = _bookTf.GetComponent<Animation>();
                AnimationJob close = new AnimationJob(anim, "open", null);
                close.Sample(0.0f);

                Show();

                // In Start and MainMenu the in-game backdrop scene stays hidden, and picking uses
                // the camera manager's camera.
                _bookIngame.gameObject.SetActive(false);
                _bookFlipPageTf.gameObject.SetActive(false);
                _bookCam = null;
            }
            else if (newState == ApplicationState.MainMenu)
            {
                Show();

                _bookIngame.gameObject.SetActive(false);
                _bookFlipPageTf.gameObject.SetActive(false);

                _bookCam = null;
            }
            else if (newState == ApplicationState.IngameMenu)
            {
                // Pauses the game and queues the zoom-in clip; until that clip ends, IsBlocking
                // suppresses mouse picking and clicks.
                Show();
                Application.Pause(PauseOperations.Pause);
                _bookIngame.gameObject.SetActive(true);
                Animation anim = _bookIngame.GetComponentInChildren<Animation>();

                if (anim != null)
                    _animations.Add(new AnimationJob(anim, "IngameZoomIn", null));

                _bookFlipPageTf.gameObject.SetActive(false);

                _bookCam = _bookIngame.GetComponentInChildren<Camera>();

                if (!_bookCam.enabled)
                    _bookCam.enabled = true;

                // The in-game book camera is asked to render a depth texture.
                _bookCam.depthTextureMode = DepthTextureMode.Depth;

                var fx = _bookCam.GetComponent<FullScreenTexture>();
                // The screenshot callback hands the sharp and blurred screenshot textures to the
                // full-screen texture. The ambient light switches only when ScreenshotReady fires.
                Application.CameraManager.ScreenShot((rt) => fx.SetTexture(CameraManager.ScreenShotTexture, CameraManager.ScreenShotBlurTexture), true, 3, 0.4f).ScreenshotReady += OnIngameScreenshotReady;
            }
            else if (newState == ApplicationState.Ingame)
            {
                // If the in-game scene is showing, the zoom-out clip is queued, and its callback
                // unpauses and hides the book. Otherwise pending clips are dropped and the book is
                // hidden, but only if any were queued.
                if (_bookIngame.gameObject.activeInHierarchy)
                {
                    Animation anim = _bookIngame.GetComponentInChildren<Animation>();

                    if (anim != null)
                    {
                        _animations.Add(new AnimationJob(anim, "IngameZoomOut", OnZoomOutAnimationDone));
                    }
                }
                else if (_animations.Count > 0)
                {
                    _animations.Clear();
                    Hide();
                }
            }
            else if (newState == ApplicationState.Loading)
            {
                // Leaving a menu for loading queues "close" with the zoom-out callback, so the
                // book unpauses and hides when the clip ends.
                if (_bookTf.gameObject.activeInHierarchy)
                {
                    if (_currentView != null)
                        _currentView.CloseAllNotifications();

                    if (oldState == ApplicationState.IngameMenu || oldState == ApplicationState.MainMenu)
                    {
                        Animation anim = _bookTf.GetComponent<Animation>();

                        if (anim != null)
                        {
                            _animations.Add(new AnimationJob(anim, "close", OnZoomOutAnimationDone));
                        }
                    }
                }
            }
        }

        private void OnIngameScreenshotReady(object sender, EventArgs e)
        {
            RenderSettings.ambientLight = INGAME_AMBIENT;
        }

        /// <summary>
        /// Shared end-of-zoom handler for zoom-out and close: lifts the pause set by the in-game
        /// menu, then hides the book.
        /// </summary>
        private void OnZoomOutAnimationDone(AnimationJob job)
        {
            Application.UnPause(PauseOperations.Pause);
            Hide();
        }

        /// <summary>
        /// Controller navigation. Nothing happens while the GUI system has picks or nothing is
        /// selected on the book. Both page screens go into one picking space, with the right page
        /// offset by the left page's width.
        /// </summary>
        private void OnMainVectorChanged(Vector2 mainVector)
        {
            if (Application.GuiSystem.HasPicks())
                return;

            if (_mouseOverElement != null)
            {
                Drawable picked = null;
                _controllerPickingHelper.Clear();

                _controllerPickingHelper.CollectPickables(_pageRootLeft, _mouseOverElement, 0);
                _controllerPickingHelper.CollectPickables(_pageRootRight, _mouseOverElement, _pageRootLeft.Width);

                // The horizontal axis needs more than 0.8 and the vertical more than 0.2. The
                // vertical result is assigned last, so for (0.9, 0.5) Up replaces Right even when
                // Up returns null.
                if (Mathf.Abs(mainVector.x) > 0.8f)
                    if (mainVector.x > 0.0)
                        picked = _controllerPickingHelper.Right();
                    else
                        picked = _controllerPickingHelper.Left();

                if (Mathf.Abs(mainVector.y) > 0.2f)
                    if (mainVector.y > 0.0)
                        picked = _controllerPickingHelper.Up();
                    else
                        picked = _controllerPickingHelper.Down();

                if (picked != null)
                    PickDrawable(picked);

                _controllerPickingHelper.Clear();
            }
        }

        /// <summary>
        /// A missing sound entry or a failed playback logs a warning and stops there. A playing
        /// sound object is moved under the generated object.
        /// </summary>
        private void PlaySfx(String name)
        {
            SfxCollection.Sfx sfx = _bookSettings.GetSfx(name);

            if (sfx == null)
            {
                UnityLogger.Log(this, "Missing sfx for: '" + name + "'", UnityLogger.Level.Warning);
                return;
            }

            GameObject sfxGo = Application.SoundManager.PlaySfx(sfx);

            if (sfxGo == null)
            {
                UnityLogger.Log(this, "Couldn't paly sfx.", UnityLogger.Level.Warning);
                return;
            }

            sfxGo.transform.parent = Application.GeneratedGameObject.transform;
        }

        /// <summary>
        /// Drops queued clips without running their callbacks and snaps the book to its closed
        /// pose. It then detaches the current view's pages and clears the selection. The book
        /// itself stays shown; Hide is not called.
        /// </summary>
        internal void ForceClose()
        {
            _animations.Clear();
            SampleBookAnimation("open");
            _prevView = _currentView;

            if (_prevView != null)
            {
                _prevView.PageLeft.Parent = null;
                _prevView.PageRight.Parent = null;
                _prevView.CloseAllNotifications();
            }

            ClearPicking();
            _currentView = null;
        }

        /// <summary>
        /// Reopening the current view does nothing. A pending "close" is finished first, with its
        /// callback, while the fields still name the old pair, so its page reparenting applies to
        /// the old views before they are replaced.
        /// </summary>
        internal virtual void OpenView(AbstractBookView view, FlipDirection flipDir = FlipDirection.Left)
        {
            if (_currentView == view)
                return;

            AbortBookAnimation("close");

            _prevView = _currentView;
            _currentView = view;

            if(_currentView != null)
                _currentView.Show();

            // No previous view: the new pages go straight onto the left and right screens, and the
            // book opens with the sound chosen by whether the in-game scene is active.
            if (_prevView == null) // hinten auf
            {
                if (_currentView != null)
                {
                    _currentView.PageLeft.Parent = _pageRootLeft;
                    _currentView.PageRight.Parent = _pageRootRight;
                }

                PlayBookAnimation("open");

                if (_bookIngame.gameObject.activeSelf)
                    PlaySfx("open_ingamemenu");
                else
                    PlaySfx("open_mainmenu");
            }
            else if (_currentView == null) // hinten zu
            {
                // No new view: the old pages stay on their screens during "close" and are detached
                // by OnBookAnimationDone.
                _prevView.CloseAllNotifications();

                PlayBookAnimation("close");

                if (_bookIngame.gameObject.activeSelf)
                    PlaySfx("close_ingamemenu");
                else
                    PlaySfx("close_mainmenu");
            }
            else
            {
                // Flip between two views: the flip-page object also turns on rendering of the
                // front and back screens until the clip ends.
                _bookFlipPageTf.gameObject.SetActive(true);

                // The old right page moves to the front screen and the new left page to the back
                // screen. The new right page lands directly on the right screen, while the old
                // left page keeps the left screen until the callback.
                if (flipDir == FlipDirection.Left) // umblaettern nach links
                {
                    PlayBookAnimation("flip_left");
                    PlaySfx("flip_page_left");

                    if (_prevView != null)
                        _prevView.PageRight.Parent = _pageRootFront;

                    if (_currentView != null)
                    {
                        _currentView.PageLeft.Parent = _pageRootBack;
                        _currentView.PageRight.Parent = _pageRootRight;
                    }
                }
                else // umblaettern nach rechts
                {
                    // The old left page moves to the back screen and the new right page to the
                    // front screen. The new left page lands directly on the left screen, while the
                    // old right page keeps the right screen until the callback.
                    PlayBookAnimation("flip_right");
                    PlaySfx("flip_page_right");

                    if (_prevView != null)
                        _prevView.PageLeft.Parent = _pageRootBack;

                    if (_currentView != null)
                    {
                        _currentView.PageLeft.Parent = _pageRootLeft;
                        _currentView.PageRight.Parent = _pageRootFront;
                    }
                }
            }
        }

        private void AbortBookAnimation(String name)
        {
            // FindAll returns a separate list, so jobs can be removed from _animations inside the
            // loop. Each match is posed at its end, its callback runs, and it is removed.
            List<AnimationJob> jobs = _animations.FindAll((job) => { return job.Name == name; });

            foreach (AnimationJob job in jobs)
            {
                job.Sample(job.Clip.length);
                job.ExecuteCallback();
                _animations.Remove(job);
            }
        }

        public void Show()
        {
            if (!_active)
            {
                // Captured before the in-game menu state changes it, so closing the book can
                // restore it.
                _previousAmbientLight = RenderSettings.ambientLight;
                _bookRootGO.SetActive(true);
                _active = true;

                // The controller subscription depends on the input type at show time;
                // OnConfigChanged adjusts it later.
                if (Application.InputManager.IsController())
                    Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;

                if (Control != null)
                    Control.BlockInteraction(BlockOperations.Gui);
            }
        }

        /// <summary>
        /// Undoes Show and clears the hovered element, calling MouseLeave. The ambient light is not
        /// restored here but in OnBookAnimationDone.
        /// </summary>
        public void Hide()
        {
            if (_active)
            {
                if (Application.InputManager.IsController())
                    Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;

                if (Control != null)
                    Control.UnblockInteraction(BlockOperations.Gui);

                if(_currentView != null)
                    _currentView.CloseAllNotifications();

                _bookRootGO.SetActive(false);

                if (_mouseOverElement != null)
                    _mouseOverElement.MouseLeave();

                _mouseOverElement = null;

                UpdateIndicator(null);

                _active = false;
            }
        }

        /// <summary>
        /// All queued jobs advance together by the GUI delta times AnimationSpeed. For example,
        /// 0.016 × 2 = 0.032 seconds of clip per frame. Callbacks run in queue order in the frame
        /// each job finishes, and finished jobs are removed after the loop.
        /// </summary>
        private void UpdateAnimations()
        {
            foreach (AnimationJob job in _animations)
            {
                job.Progress(Application.GuiSystem.DeltaTime * _bookSettings.AnimationSpeed);

                if (job.Done)
                    job.ExecuteCallback();
            }

            _animations.RemoveAll((job) => job.Done);
        }

        /// <summary>
        /// Only poses the first frame; the callback given to the job is never run here.
        /// </summary>
        private void SampleBookAnimation(String name)
        {
            Animation anim = _bookTf.GetComponent<Animation>();
            AnimationJob open = new AnimationJob(anim, name, OnBookAnimationDone);

            open.Sample(0.0f);
        }

        /// <summary>
        /// Queues from time 0 without removing other book jobs, so the job only ends through
        /// UpdateAnimations or AbortBookAnimation.
        /// </summary>
        private void PlayBookAnimation(String name)
        {
            Animation anim = _bookTf.GetComponent<Animation>();
            AnimationJob job = new AnimationJob(anim, name, OnBookAnimationDone);

            _animations.Add(job);
        }

        /// <summary>
        /// Moves the old view's pages off all screens and puts the current view's pages on left and
        /// right. When no view remains and the loaded level is not "start", it restores the ambient
        /// light captured in Show.
        /// </summary>
        private void OnBookAnimationDone(AnimationJob job)
        {
            if (_prevView != null)
            {
                _prevView.PageLeft.Parent = null;
                _prevView.PageRight.Parent = null;
            }

            if (_currentView != null)
            {
                _currentView.PageLeft.Parent = _pageRootLeft;
                _currentView.PageRight.Parent = _pageRootRight;
            }
            else if (UnityEngine.Application.loadedLevelName != "start")
            {
                RenderSettings.ambientLight = _previousAmbientLight;
            }

            _switchedPages = true;

            OnAnimationDone.Invoke(this, new ItemEventArgs<string>(job.Name));
        }

        /// <summary>
        /// Picking, then screen updates, then rendering, then the render-texture check, then
        /// animation; a clip that finishes this frame hides the flip page at the next RenderPages.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if (_active)
            {
                UpdatePicking();
                UpdatePages();
                RenderPages();
                ValidateRTs();

                UpdateAnimations();
            }
        }

        /// <summary>
        /// Controller input is handled through OnMainVectorChanged instead. Mouse and touch raycast
        /// each frame only when the GUI system has no picks. Otherwise the book drops its own hover
        /// so that both systems don't hold a hovered element at once.
        /// </summary>
        private void UpdatePicking()
        {
            if (Application.InputManager.IsController())
                return;

            if (!Application.GuiSystem.HasPicks())
                HandleUserInput();
            else if (_mouseOverElement != null)
            {
                _mouseOverElement.MouseLeave();
                _mouseOverElement = null;

                if (_indicator != null)
                    _indicator.Visible = false;
            }
        }

        /// <summary>
        /// Skipped on PS3. While the in-game scene is showing, it takes a new screenshot when the
        /// blurred texture has no native pointer. That call does not subscribe to ScreenshotReady,
        /// so the ambient light is left alone.
        /// </summary>
        private void ValidateRTs()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.PS3)
                return;

            if (_active && _bookIngame.gameObject.activeInHierarchy)
            {
                // update rt
                var fx = _bookCam.GetComponent<FullScreenTexture>();
                CameraManager.ScreenShotBlurTexture.GetNativeTexturePtr();

                if (CameraManager.ScreenShotBlurTexture.GetNativeTexturePtr() == IntPtr.Zero)
                    Application.CameraManager.ScreenShot((rt) => fx.SetTexture(CameraManager.ScreenShotTexture, CameraManager.ScreenShotBlurTexture), true, 3, 0.4f);
            }
        }


        private void RenderPages()
        {
            // The flip clip has ended, so the flip page is hidden before this frame's render.
            if (_switchedPages)
            {
                _bookFlipPageTf.gameObject.SetActive(false);
                _switchedPages = false;
            }

            _pageRootLeft.Render();
            _pageRootRight.Render();

            if (_bookFlipPageTf.gameObject.activeInHierarchy)
            {
                _pageRootFront.Render();
                _pageRootBack.Render();
            }
        }

        private void UpdatePages()
        {
            _pageRootLeft.Update(Application.GuiSystem.DeltaTime);
            _pageRootRight.Update(Application.GuiSystem.DeltaTime);

            if (_bookFlipPageTf.gameObject.activeInHierarchy)
            {
                _pageRootFront.Update(Application.GuiSystem.DeltaTime);
                _pageRootBack.Update(Application.GuiSystem.DeltaTime);
            }
        }

        /// <summary>
        /// Raycasts for the element under the cursor and routes the result, including null, through
        /// PickDrawable.
        /// </summary>
        private void HandleUserInput()
        {
            Drawable hitItem = UpdateSelectedItem();
            PickDrawable(hitItem);
        }

        /// <summary>
        /// Ignored in the Credits state and when the element is unchanged. On touch input,
        /// MouseEnter and the indicator move run only while a finger is down, but the element is
        /// still recorded. The old element's MouseLeave runs after the new one's MouseEnter.
        /// </summary>
        public void PickDrawable(Drawable picked)
        {
            if (Application.ApplicationState == ApplicationState.Credits)
                return;

            if (picked != _mouseOverElement && Application.GuiSystem.IsPickable(picked))
            {
                if (picked != null)
                {
                    if (!Application.InputManager.IsTouch() || TouchInputProvider.GetTouchCount() > 0)
                    {
                        picked.MouseEnter();
                        UpdateIndicator(picked);
                    }

                    if (picked is IInteractable)
                        Application.InGameViewManager.MouseOverTextView.MouseOverText = (picked as IInteractable).ToolTip;
                }

                if (_mouseOverElement != null)
                    _mouseOverElement.MouseLeave();

                _mouseOverElement = picked;
            }
        }

        /// <summary>
        /// Switching to Controller or Touch creates the indicator, parented to the hovered element
        /// or to the right page screen. Any other input destroys it.
        /// </summary>
        private void UpdateIndicator(InputType input)
        {
            if (_indicator == null && (input == InputType.Controller || input == InputType.Touch))
            {
                AbstractGuiElement parent = _mouseOverElement;

                if (parent == null)
                    parent = _pageRootRight;

                _indicator = Application.GuiElementFactory.Create<GuiSprite>(GetType().Name + "/Indicator", parent);
                _indicator.TextureAtlas = Application.GuiSystem.GetTexture("Common/selection_indicator");
                // The sprite's right edge is anchored to its parent's left edge, and X shifts it
                // INDICATOR_PADDING further left; it is 30 by 15 and vertically centred.
                _indicator.HAnchor = Container.HorizontalAlignment.Left;
                _indicator.HOrigin = Container.HorizontalAlignment.Right;
                _indicator.VAnchor = Container.VerticalAlignment.Center;
                _indicator.VOrigin = Container.VerticalAlignment.Center;
                _indicator.Width = 30;
                _indicator.Height = 15;
                _indicator.X = -INDICATOR_PADDING;
                _indicator.Visible = _mouseOverElement != null;
                _indicator.Pickable = false;
            }
            else if (_indicator != null && input != InputType.Controller && input != InputType.Touch)
            {
                Application.GuiElementFactory.Destroy(_indicator, false);
                _indicator = null;
            }
        }

        /// <summary>
        /// Re-parents the indicator to the picked element at the same depth with Y reset, or hides
        /// it when nothing is picked; nothing happens when no indicator exists.
        /// </summary>
        private void UpdateIndicator(Drawable picked)
        {
            if (_indicator != null)
            {
                if (picked != null)
                {
                    _indicator.Parent = picked;
                    _indicator.ZDepth = picked.ZDepth;

                    _indicator.Y = 0;

                    _indicator.Visible = true;
                }
                else
                {

                    _indicator.Visible = false;
                }
            }
        }

        /// <summary>
        /// Null while the book is inactive. In the in-game menu it is the book camera; otherwise it
        /// is the camera manager's current camera, if there is one.
        /// </summary>
        private Camera ViewCam
        {
            get
            {
                if (_active)
                {
                    if (_bookCam != null)
                        return _bookCam;
                    
                    if (Application.CameraManager.CurrentCamera != null)
                        return Application.CameraManager.CurrentCamera.Camera;
                }

                return null;
            }
        }

        /// <summary>
        /// Casts up to 10 units on the "Gui" layer against the book's mesh collider. The hit's
        /// texture coordinate is converted with the left screen to choose a side. For example, with
        /// a left screen 512 wide, a point mapping to x 700 goes to the right page. Each screen
        /// converts the same coordinate with its own mapping.
        /// </summary>
        private Drawable UpdateSelectedItem()
        {
            if (!IsBlocking() && ViewCam != null && Application.InputManager.CursorPosition != null)
            {
                Vector3 pos = Application.InputManager.CursorPosition.Value;
                RaycastHit hit;
                int layerMask = 1 << LayerMask.NameToLayer("Gui");

                if (Physics.Raycast(ViewCam.ScreenPointToRay(pos), out hit, 10, layerMask))
                {
                	Vector2 pointerPos = _pageRootLeft.UVToScreen(hit.textureCoord);
                	
                	if(pointerPos.x <= _pageRootLeft.ScreenRect.width)
                    	return Pick<Drawable>(_pageRootLeft, hit.textureCoord);
                    else
                    	return Pick<Drawable>(_pageRootRight, hit.textureCoord);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null while blocking. It converts the texture coordinate into the screen's
        /// coordinates, sorts the hits by Drawable's own ordering, and returns the first visible
        /// one.
        /// </summary>
        private T Pick<T>(Screen screen, Vector2 position)
            where T : Drawable
        {
            if (!IsBlocking())
            {
                Vector2 scPos = screen.UVToScreen(position);
                IEnumerable<T> drawables = screen.Pick<T>(scPos);
                List<T> list = Enumerable.ToList(drawables);

                list.Sort();

                foreach (T item in list)
                {
                    if (item != null && item.Visible)
                    {
                        return item as T;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the parent chain until it reaches a parent of type Page.
        /// </summary>
        private GUI.Book.Page GetPage(AbstractGuiElement element)
        {
            if (element.Parent != null && element.Parent is GUI.Book.Page)
                return element.Parent as GUI.Book.Page;
            else
                return GetPage(element.Parent);
        }

        public object DepthOfField
        {
            get;
            set;
        }

        /// <summary>
        /// Fonts are resolved against the global GUI settings loaded in InitSettings.
        /// </summary>
        public GuiFont GetFont(string name)
        {
            return Application.ResourceManager.GetFont(name, _guiSettings);
        }

        public string Localize(string key)
        {
            return Application.ResourceManager.GetLocalizedString(key);
        }

        /// <summary>
        /// Only Controller-to-Classic and Classic-to-Controller change the controller subscription;
        /// transitions involving Touch leave it as it is. The indicator is then created or
        /// destroyed to match.
        /// </summary>
        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            if (oldConfig.Input == InputType.Controller && newConfig.Input == InputType.Classic)
                Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;

            if (oldConfig.Input == InputType.Classic && newConfig.Input == InputType.Controller)
                Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;

            UpdateIndicator(newConfig.Input);
        }

        /// <summary>
        /// Returns true whenever the book is active, even when nothing was clicked, and false only
        /// when inactive. A click needs a hovered element, no queued clip, and either a
        /// non-interactable element or one whose IsClickable holds. The indicator stays on the
        /// clicked element; otherwise it is hidden.
        /// </summary>
        public bool Clicked()
        {
            if (_active)
            {
                if (_mouseOverElement != null && !IsBlocking() &&
                    (!(_mouseOverElement is IInteractable) || (_mouseOverElement as IInteractable).IsClickable()))
                {
                    _mouseOverElement.Click();
                    UpdateIndicator(_mouseOverElement);
                    return true;
                }

                UpdateIndicator(null);
            }

            return _active;
        }

        /// <summary>
        /// Tries a click first. If the book is active and nothing was clicked, it forgets the
        /// hovered element, hides the indicator and still returns true.
        /// </summary>
        public bool LongTouched()
        {
            if (Clicked())
            {
                return true;
            }
            else if (_active)
            {
                _mouseOverElement = null;

                if (_indicator != null)
                    _indicator.Visible = false;

                return true;
            }

            return false;
        }

        internal bool PickedInteractable()
        {
            return _mouseOverElement != null && _mouseOverElement is IInteractable;
        }

        /// <summary>
        /// Runs one raycast pick immediately, whatever the input type, and returns whatever is
        /// hovered afterwards.
        /// </summary>
        internal object UpdatePickingAndGetObject()
        {
            HandleUserInput();
            return _mouseOverElement;
        }

        internal bool IsBlocking()
        {
            // True while any clip is queued, the zoom clips included.
            return  _animations.Count > 0;
        }

        internal bool HasPicks()
        {
            return _mouseOverElement != null;
        }

        /// <summary>
        /// Calls MouseLeave on the hovered element and hides the indicator; the indicator object
        /// itself is kept.
        /// </summary>
        internal void ClearPicking()
        {
            if(_mouseOverElement != null)
                _mouseOverElement.MouseLeave();

            _mouseOverElement = null;

            if (_indicator != null)
                _indicator.Visible = false;
        }
    }
}
