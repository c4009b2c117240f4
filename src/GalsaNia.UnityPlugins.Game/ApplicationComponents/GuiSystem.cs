/*
 * Runs the GUI layer: Init builds a GUI camera, a Screen, safe-frame margins and a fade curtain
 * from a settings asset, and OnUpdate then measures real-time delta, reapplies screen settings,
 * refreshes hover picking, advances the curtain and updates and renders the screen each frame.
 * Picking keeps two lists: _picksNew is filled from the cursor or by controller navigation, and
 * _picksOld holds the committed result, whose first entry receives enter, leave, click and
 * long-touch events. A stack of picking roots limits which drawables may be picked. Scene-change
 * callbacks lower and raise the curtain and hold the change as a blocking action until a timed
 * fade ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.PickingHelper;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using Camera = UnityEngine.Camera;
using Screen = GalsaNia.UnityPlugins.Game.GUI.Screen;
using ItemAsset = GalsaNia.Game.Core.Assets.ItemAsset;
using Object = UnityEngine.Object;
using Resolution = UnityEngine.Resolution;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(ResourceManager))]
    [RequireApplicationComponent(typeof(Config))]
    // ReSharper disable once InconsistentNaming
    public class GuiSystem : AbstractApplicationComponent, IGuiSystem
    {
        /// <summary>
        /// Orthogonal steps with Left/Right/Up/Down on the stick's dominant axes; BestFit hands the
        /// whole direction vector to DirectionalPicking.BestFit.
        /// </summary>
        public enum ControllerPickingMode
        {
            Orthogonal,
            BestFit,
        }

        /// <summary>
        /// Values are used directly as ZDepth via LayerToZDepth. Picking sorts ascending by ZDepth,
        /// so Error (50) lands before Menu (500), and index 0 of the pick list is the element
        /// treated as picked.
        /// </summary>
        public enum Layer
        {
            Unknown = 5000,
            Background = 1000,
            Ingame = 700,
            Menu = 500,
            Curtain = 300,
            Loading = 200,
            Busy = 180,
            Text = 150,
            Info = 100,
            Error = 50,
        }

        private Camera _guiCam;

        private Curtain _curtain = null;
        private Screen _guiScreen;
        private GlobalGuiSettings _settings;
        private Margin _safeFrame = null;
        private Margin _smallSafeFrame = null;
        /// <summary>
        /// Prefix for settings lookups, so LoadGlobalSettings("Settings") asks the resource manager
        /// for "GUI/Settings".
        /// </summary>
        private static string BASE_PATH = "GUI/";

        private GameObject _guiSystemGO = null;
        /// <summary>
        /// Real time of the previous frame; it starts at 0, so the first UpdateDeltaTime yields the
        /// whole time since startup unless ResetDeltaTime ran first.
        /// </summary>
        private float _oldTime = 0.0f;

        private float _deltaTime = 0.0f;

        private AbstractGuiElement _pickingRoot;

        /// <summary>
        /// Committed picks from the last change, sorted by ascending ZDepth; every query and event
        /// uses this list, and _picksNew is only scratch compared against it.
        /// </summary>
        private List<Drawable> _picksOld = new List<Drawable>();
        private List<Drawable> _picksNew = new List<Drawable>();

        private DirectionalPicking _controllerPickingHelper = new DirectionalPicking();
        public ControllerPickingMode ControllerPicking = ControllerPickingMode.Orthogonal;

        public Camera GuiCamera
        {
            get { return _guiCam; }
        }

        public Curtain Curtain
        {
            get { return _curtain; }
        }

        public Margin SafeFrame
        {
            get { return _safeFrame; }
        }

        public Margin SmallSafeFrame
        {
            get { return _smallSafeFrame; }
        }

        public Screen Screen
        {
            get { return _guiScreen; }
        }

        public GlobalGuiSettings Settings
        {
            get { return _settings; }
        }

        private Transform _Parent
        {
            get { return _guiSystemGO.transform; }
        }

        public float DeltaTime
        {
            get { return _deltaTime; }
        }


        public AbstractGuiElement CurrentPickingRoot
        {
            get { return _pickingRoot; }
        }

        /// <summary>
        /// Top of this stack is mirrored in _pickingRoot; when the stack is empty the root is null
        /// and every drawable counts as pickable.
        /// </summary>
        private Stack<AbstractGuiElement> _pickingRootStack = new Stack<AbstractGuiElement>();

        public GuiSystem(AbstractGameApplication application)
            : base(application)
        {
        }


        public static int LayerToZDepth(Layer layer)
        {
            return (int) layer;
        }

        public T LoadGlobalSettings<T>(string path) where T : ScriptableObject
        {
            return Application.ResourceManager.GetResource<T>(BASE_PATH + path);
        }

        public GuiFont GetFont(string name)
        {
            return Application.ResourceManager.GetFont(name, Settings);
        }

        public string Localize(string key)
        {
            return Application.ResourceManager.GetLocalizedString(key);
        }

        /// <summary>
        /// Order matters: the camera reads _settings, Screen needs the camera, the safe frames bind
        /// to the screen, and UpdateSettings must size the screen before InitCurtain reads its
        /// Width and Height.
        /// </summary>
        public override void Init()
        {
            InitGameObject();
            InitSettings();
            InitCamera();

            InitScreen();


            InitSafeFrame();
            UpdateSettings();
            InitCurtain();
            UpdateControllerInput();

            base.Init();
        }

        /// <summary>
        /// Removing the handler first keeps at most one subscription when this runs again from
        /// OnConfigChanged; removing a handler that was never added does nothing.
        /// </summary>
        private void UpdateControllerInput()
        {
            Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;
            if (Application.InputManager.IsController())
                Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;
        }

        private void InitSafeFrame()
        {
            _safeFrame = Application.GuiElementFactory.CreatePropertyBound<Margin>("SafeFrame", _guiScreen);
            _smallSafeFrame = Application.GuiElementFactory.CreatePropertyBound<Margin>("SmallSafeFrame", _guiScreen);
        }

        private void InitCurtain()
        {
            var curtainSprite =
                Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("CurtainOverlay", _guiScreen);

            curtainSprite.Visible = false;
            curtainSprite.ZDepth = LayerToZDepth(Layer.Curtain);

            _curtain = new Curtain(_guiScreen.Width, _guiScreen.Height, curtainSprite);
        }

        private void InitGameObject()
        {
            _guiSystemGO = new GameObject("GuiSystem");
            _guiSystemGO.transform.parent = Application.GeneratedGameObject.transform;
        }

        private void InitSettings()
        {
            _settings = LoadGlobalSettings<GlobalGuiSettings>("Settings");
        }

        private void InitScreen()
        {
            _guiScreen = new Screen(this, _guiCam);
        }

        private void InitCamera()
        {
            // Orthographic size 0.5 makes the view exactly one world unit tall, and depth-only
            // clearing keeps what lower-depth cameras already drew.
            _guiCam = new GameObject(_settings.GuiCameraSettings.Name, typeof (Camera)).camera;

            _guiCam.cullingMask = (int) _settings.GuiCameraSettings.CullingMask;
            _guiCam.tag = _settings.GuiCameraSettings.Tag;

            _guiCam.depth = _settings.GuiCameraSettings.Depth;
            _guiCam.clearFlags = CameraClearFlags.Depth;
            _guiCam.orthographic = true;
            _guiCam.orthographicSize = 0.5f;

            // The listener starts disabled and is switched only through SetAudioListenerEnable.
            _guiCam.gameObject.AddComponent<AudioListener>().enabled = false;
            _guiCam.transform.parent = _Parent;
        }

        internal void SetAudioListenerEnable(bool enabled)
        {
            _guiCam.GetComponent<AudioListener>().enabled = enabled;
        }

        /// <summary>
        /// Only a curtain scene change with a positive exit time fades here. If the curtain is
        /// already falling, its remaining time is reset instead of starting a second blocking
        /// action; otherwise the change is held until the Down callback reports the fade done.
        /// </summary>
        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
            if (request.UseCurtain && request.ExitFadeTime > 0.0f)
            {
                if (_curtain.IsFading && _curtain.TargetState == Curtain.State.Down)
                {
                    _curtain.SetRemainingDownTime(request.ExitFadeTime);
                }
                else
                {
                    actions.SetBlockingActionStart(this);
                    _curtain.Down(request.ExitFadeTime,
                        (result) => actions.SetBlockingActionDone(this));
                }
            }
        }

        /// <summary>
        /// Drops the curtain with no duration so the switch happens behind a covered screen,
        /// whether or not a fade already ran.
        /// </summary>
        public override void OnSceneChange(SceneChangeRequest request)
        {
            if (request.UseCurtain)
                _curtain.Down();
        }

        public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
        {
            // While the curtain is still fading it is left alone, so no Up and no blocking action
            // happen on this call.
            if (Curtain.IsFading)
                return;

            if (request.UseCurtain)
            {
                // Restarts the frame clock so the time spent loading does not arrive as one huge
                // delta in the first frame of the fade-in.
                ResetDeltaTime();

                if (request.EnterFadeTime > 0.0f)
                {
                    actions.SetBlockingActionStart(this);
                    _curtain.Up(request.EnterFadeTime,
                        (result) => actions.SetBlockingActionDone(this));
                }
                else
                    _curtain.Up();
            }
            else
                _curtain.Up();
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            if (oldConfig.Fullscreen != newConfig.Fullscreen)
                Application.SetFullscreen(newConfig.Fullscreen);

            if (!oldConfig.Resolution.Equals(newConfig.Resolution))
                Application.SetResolution(newConfig.Resolution);

            if (!oldConfig.Input.Equals(newConfig.Input))
                UpdateControllerInput();
        }

        /// <summary>
        /// The screen is resized from the settings first, so the curtain then picks up the new
        /// Width and Height.
        /// </summary>
        public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution)
        {
            UpdateSettings();
            UpdateCurtain();
        }

        private void UpdateCurtain()
        {
            _curtain.Resize(_guiScreen.Width, _guiScreen.Height);
        }

        /// <summary>
        /// Returns Vector2.zero when there is no current game camera. Converting the Vector3 to
        /// Vector2 drops the depth component, and TargetToScreen maps target pixels into GUI screen
        /// space.
        /// </summary>
        public Vector2 WorldToScreenPosition(Vector3 worldPosition)
        {
            if (Application.CameraManager.CurrentCamera == null ||
                Application.CameraManager.CurrentCamera.Camera == null)
                return Vector2.zero;

            var screenPos = Application.CameraManager.CurrentCamera.Camera.WorldToScreenPoint(worldPosition);

            Vector2 result = screenPos;

            return _guiScreen.TargetToScreen(result);
        }

        /// <summary>
        /// Picking runs before the update and render so hover changes take effect in this frame.
        /// </summary>
        public override void OnUpdate()
        {
            UpdateDeltaTime();
            UpdateSettings();

            UpdatePicking();

            _curtain.Update(_deltaTime);
            _guiScreen.Update(_deltaTime);
            _guiScreen.Render();
        }

        /// <summary>
        /// realtimeSinceStartup is not scaled by Time.timeScale, so the GUI keeps animating while
        /// game time is slowed or stopped; e.g. 10.000 then 10.016 gives a delta of 0.016.
        /// </summary>
        private void UpdateDeltaTime()
        {
            _deltaTime = Time.realtimeSinceStartup - _oldTime;
            _oldTime = Time.realtimeSinceStartup;
        }

        private void ResetDeltaTime()
        {
            _deltaTime = 0;
            _oldTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Runs every frame and on resolution change. A RenderTargetRect with positive width and
        /// height is used as is, else the default rect; a ReferenceWidth of 0 or less selects the
        /// height-only overload.
        /// </summary>
        private void UpdateSettings()
        {
            if (_settings != null)
            {
                if (_settings.RenderTargetRect.width > 0 && _settings.RenderTargetRect.height > 0)
                    _guiScreen.SetTargetRect(_settings.RenderTargetRect);
                else
                    _guiScreen.SetDefaulTargetRect();

                if (_settings.ReferenceWidth > 0)
                    _guiScreen.SetScreenDimensions(_settings.ReferenceWidth, _settings.ReferenceHeight);
                else
                    _guiScreen.SetScreenDimensions(_settings.ReferenceHeight);
            }
        }

        /// <summary>
        /// Depth-first over the whole element tree; returns true at the first element that reports
        /// blocking.
        /// </summary>
        private bool IsBlocking(IEnumerable<AbstractGuiElement> children)
        {
            foreach (var child in children)
                if (child.IsBlocking() || IsBlocking(child.Children))
                    return true;
            return false;
        }

        public bool IsBlocking()
        {
            return IsBlocking(_guiScreen.Children);
        }

        public void PushPickingRoot(AbstractGuiElement root)
        {
            _pickingRootStack.Push(root);
            _pickingRoot = root;
        }

        /// <summary>
        /// Pops only when root is on top, so a mismatched call leaves the stack as is but still
        /// resyncs _pickingRoot to the current top. E.g. stack [A, B] with Pop(A) keeps B as the
        /// root.
        /// </summary>
        public void PopPickingRoot(AbstractGuiElement root)
        {
            if (_pickingRootStack.Count > 0)
            {
                if (_pickingRootStack.Peek() == root)
                    _pickingRootStack.Pop();
            }

            if (_pickingRootStack.Count > 0)
                _pickingRoot = _pickingRootStack.Peek();
            else
                _pickingRoot = null;
        }

        /// <summary>
        /// With a controller, cursor picking is skipped and the selection changes only through
        /// OnMainVectorChanged or PickDrawable.
        /// </summary>
        private void UpdatePicking()
        {
            if (Application.InputManager.IsController()) return;
            if (Pick<Drawable>(_picksNew))
            {
            }

            UpdatePickedDrawables();
        }


        /// <summary>
        /// Navigation needs a current pick to start from; candidates come from the picking root, or
        /// from the whole screen when there is no root, and the helper is cleared before and after.
        /// </summary>
        private void OnMainVectorChanged(Vector2 mainVector)
        {
            if (_picksOld.Count > 0)
            {
                var myDrawable = _picksOld[0];
                if (myDrawable != null)
                {
                    Drawable newDrawable = null;

                    _controllerPickingHelper.Clear();
                    _controllerPickingHelper.CollectPickables(_pickingRoot ?? _guiScreen, myDrawable, 0f);

                    if (ControllerPicking == ControllerPickingMode.Orthogonal)
                    {
                        if (Mathf.Abs(mainVector.x) > 0.8f)
                            if (mainVector.x > 0f) newDrawable = _controllerPickingHelper.Right();
                            else newDrawable = _controllerPickingHelper.Left();
                        // The y test runs after the x test, so with both past their thresholds
                        // vertical wins; e.g. (0.9, 0.3) moves Up, not Right, while (0.9, 0.1)
                        // moves Right.
                        if (Mathf.Abs(mainVector.y) > 0.2f)
                            if (mainVector.y > 0f) newDrawable = _controllerPickingHelper.Up();
                            else newDrawable = _controllerPickingHelper.Down();
                    }
                    else
                    {
                        if (mainVector.magnitude > 0.5f)
                            newDrawable = _controllerPickingHelper.BestFit(mainVector);
                    }

                    if (newDrawable != null) PickDrawable(newDrawable);
                    _controllerPickingHelper.Clear();
                }
            }
        }

        /// <summary>
        /// Nothing happens unless the list contents or order changed. The old top gets MouseLeave
        /// and the first pickable new entry gets MouseEnter, each only while it still has a parent,
        /// and then the new list is copied into _picksOld.
        /// </summary>
        private void UpdatePickedDrawables()
        {
            if (!_picksOld.SequenceEqual(_picksNew))
            {
                Drawable drawable;

                if (_picksOld.Count > 0)
                {
                    drawable = _picksOld[0];
                    if (drawable.Parent != null)
                        drawable.MouseLeave();
                }

                if (_picksNew.Count > 0)
                {
                    drawable = _picksNew.Where(drawale => drawale.Pickable).First();
                    if (drawable.Parent != null)
                        drawable.MouseEnter();
                }

                _picksOld.Clear();
                _picksOld.AddRange(_picksNew);

                if (Context != null)
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
            }
        }

        private bool Pick<T>(List<T> results) where T : Drawable
        {
            results.Clear();
            if (Application.Cursor.Position.HasValue && Application.Cursor.Position.HasValue)
                results.AddRange(_guiScreen.Pick<T>(Application.Cursor.Position.Value));
            // Sorts ascending by ZDepth so the lowest-depth hit ends up at index 0.
            results.Sort((a, b) => a.ZDepth - b.ZDepth);
            return results.Count > 0;
        }

        /// <summary>
        /// Replaces the scratch list with this single drawable, so after the update _picksOld holds
        /// just it; hidden, unpickable or out-of-root drawables are ignored.
        /// </summary>
        internal void PickDrawable(Drawable pick)
        {
            if ((pick != null) && pick.Visible && pick.Pickable && IsPickable(pick))
            {
                _picksNew.Clear();
                _picksNew.Add(pick);
                UpdatePickedDrawables();
            }
        }

        /// <summary>
        /// The walk starts at the parent, so the picking root itself never counts as inside its own
        /// subtree.
        /// </summary>
        public bool IsPickable(Drawable pick)
        {
            if (_pickingRoot == null) return true;
            // parent need to be _pickingRoot
            for (var current = pick.Parent; current != null; current = current.Parent)
            {
                if (current == _pickingRoot) return true;
            }
            return false;
        }

        /// <summary>
        /// Emptying the scratch list makes the next update send MouseLeave to the current top and
        /// clear _picksOld.
        /// </summary>
        internal void ClearPicking()
        {
            _picksNew.Clear();
            UpdatePickedDrawables();
        }

        /// <summary>
        /// When any element blocks, returns true without clicking anything. Otherwise picking is
        /// refreshed so the click goes to what lies under the cursor now, or to the controller
        /// selection, and the drawable's own result is returned.
        /// </summary>
        internal bool Clicked()
        {
            if (IsBlocking()) return true;

            UpdatePicking();
            if (_picksOld.Count > 0)
            {
                var drawable = _picksOld[0];
                if (drawable != null)
                {
                    var isPicked = drawable.Click();
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
                    return isPicked;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as Clicked, forwarding the start of a long touch to the top pick.
        /// </summary>
        internal bool LongTouchStarted()
        {
            if (IsBlocking()) return true;

            UpdatePicking();

            if (_picksOld.Count > 0)
            {
                var drawable = _picksOld[0];
                if (drawable != null)
                {
                    var isPicked = drawable.LongTouchStarted();
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
                    return isPicked;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as Clicked, forwarding the end of a long touch to the top pick.
        /// </summary>
        internal bool LongTouchEnded()
        {
            if (IsBlocking()) return true;

            UpdatePicking();

            if (_picksOld.Count > 0)
            {
                var drawable = _picksOld[0];
                if (drawable != null)
                {
                    var isPicked = drawable.LongTouchEnded();
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
                    return isPicked;
                }
            }

            return false;
        }

        internal bool HasPicks()
        {            
                return _picksOld.Count > 0 && _picksOld[0] != null;
        }

        internal ImageAtlas GetImageAtlas(string id)
        {
            return Application.ResourceManager.GetImageAtlas(id);
        }

        internal Texture GetTexture(string id)
        {
            return Application.ResourceManager.GetGuiTexture(id);
        }

        internal Texture GetInventoryIcon(ItemAsset itemAsset)
        {
            return Application.ResourceManager.GetInventoryIcon(itemAsset);
        }

        /// <summary>
        /// Looks only at the top pick; returns null when it does not carry an item asset.
        /// </summary>
        internal ItemAsset GetMouseOverItem()
        {
            if (_picksOld.Count > 0)
            {
                var drawable = _picksOld[0];
                if (drawable is IGuiItemAsset)
                    return (drawable as IGuiItemAsset).ItemAsset;
            }
            return null;
        }

        internal Drawable GetMouseOverDrawable()
        {
            if (_picksOld.Count > 0)
            {
                return _picksOld[0];
            }
            return null;
        }

        internal Texture GetInputIcon(InputAction inputAction)
        {
            return Application.ResourceManager.GetInputIcon(inputAction);
        }

        internal bool IsControllerInput()
        {
            return Application.InputManager.IsController();
        }

        internal bool IsTouchInput()
        {
            return Application.InputManager.IsTouch();
        }

        /// <summary>
        /// Prefers the top pick's item asset, falls back to the drawable itself, and returns null
        /// when nothing is picked.
        /// </summary>
        internal object UpdatePickingAndGetObject()
        {
            object _Object = null;
            UpdatePicking();
            _Object = GetMouseOverItem();
            if (_Object == null && _picksOld.Count > 0)
                _Object = _picksOld[0];
            return _Object;
        }

        internal bool PickedInteractable()
        {
            return _picksOld.Count > 0 && _picksOld[0] is IInteractable;
        }

        /// <summary>
        /// Returns an empty string when the top pick is missing or not interactable.
        /// </summary>
        public string GetToolTip()
        {
            if (_picksOld.Count > 0 && _picksOld[0] is IInteractable)
                return (_picksOld[0] as IInteractable).ToolTip;
            return "";
        }

        /// <summary>
        /// Picked means being the top entry; IsHovered below accepts any entry, so overlapping
        /// drawables under the cursor are all hovered.
        /// </summary>
        internal bool IsPicked(Drawable drawable)
        {
            return _picksOld.Count > 0 && _picksOld[0] == drawable;
        }

        internal bool IsHovered(Drawable drawable)
        {
            return _picksOld.Count > 0 && _picksOld.Contains(drawable);
        }
    }
}
