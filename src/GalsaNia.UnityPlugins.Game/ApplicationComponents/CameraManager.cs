/*
 * Manages the scene's camera shots. After a scene loads it turns off the non-GUI cameras and wraps
 * each ShotIdentifier in a SceneCamera keyed by shot name. It then switches between shots, either
 * directly or through a transition animation. Every switch path ends in SetShot, which deactivates
 * the previous camera, activates the new one, raises ShotChanged, rebuilds the focus guide, may
 * spawn the avatar at a matching spawn point and, when asked, reports the shot to the game
 * context. OnSceneChange clears the shot table, the current camera and the list of deactivated
 * cameras before OnSceneChanged rebuilds them for the new scene. The class also turns the cameras
 * off and back on as a group, forwards focus requests to TargetChanged listeners, and provides
 * shared render textures and a ScreenShot component on whichever camera is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneChange;

using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class CameraManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Holds the names of the shots found by the last IdentifyShots call, copied into a new
        /// array on each read.
        /// </summary>
        public string[] Shots
        {
            get { return shots.Keys.ToArray(); }
        }

        private const int SCREENSHOT_WIDTH = 544;
        private const int SCREENSHOT_HEIGHT = 306;

        public SceneCamera CurrentCamera { get; private set; }
        /// <summary>
        /// Returns null while the application is loading, so SpawnCharacter and
        /// GetDefaultCameraTarget skip avatar work during a scene load.
        /// </summary>
        public SceneCharacter CurrentAvatar
        {
            get
            {
                return (Application.ApplicationState == ApplicationState.Loading) ?
                    null : Application.SceneManager.GetAvatarCharacter();
            }
        }

        public EventUtil<ShotChangedEventHandler> ShotChanged = new EventUtil<ShotChangedEventHandler>();
        public EventUtil<TargetChangedEventHandler> TargetChanged = new EventUtil<TargetChangedEventHandler>();

        /// <summary>
        /// Filled by IdentifyShots and cleared on scene change. The public switch methods check
        /// ContainsKey first because SetShot indexes it directly.
        /// </summary>
        private Dictionary<string, SceneCamera> shots;
        /// <summary>
        /// Cleared and rebuilt on every SetShot. GetDefaultCameraTarget passes the avatar's focus
        /// position through it.
        /// </summary>
        private FocusTargetMap _shotGuide = new FocusTargetMap();

        public bool ShotChangeBlocked { get { return _shotChangeBlocked; } }
        /// <summary>
        /// Set true while the avatar's spawn action runs, and reset by the SpawnAt callback.
        /// </summary>
        private bool _shotChangeBlocked = false;
        
        /// <summary>
        /// Holds the cameras that DeactivateActiveCameras turned off, so that
        /// ActivateDeactivatedCameras turns back on only those. A non-empty list means a
        /// deactivation is in effect.
        /// </summary>
        private List<Camera> _deactivatedCameras = new List<Camera>();

        /// <summary>
        /// Static, so every instance shares it. It is created lazily by the ScreenShotTexture
        /// property.
        /// </summary>
        private static RenderTexture _screenShotTexture;
        private static RenderTexture _screenShotBlurTexture;

        public CameraManager(AbstractGameApplication application) : base(application)
        {
            shots = new Dictionary<string,SceneCamera>();
        }

        public override void Init()
        {
            base.Init();
        }

        //Update_Luafication, ChangeVideoSettingsCommand, RefreshScreenResolutionState
        public override void OnScreenResolutionChanged(UnityEngine.Resolution oldResotion, UnityEngine.Resolution newResolution)
        {
            // Only textures that already exist are recreated at the new size. Textures that were
            // never requested stay uncreated.
            UpdateScreenShotTextures(Screen.width, Screen.height);

            // Re-applies the current shot, so the camera is activated again with the aspect ratio
            // the config now reports.
            RefreshCurrentShot();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Unsubscribes from the old control and subscribes to the new one, so only the active
            // control's InteractableChanged reaches this manager.
            if (oldContext != null)
                ((UnityGameControl)oldControl).InteractableChanged -= OnInteractableChanged;

            if (newContext != null)
                ((UnityGameControl)newControl).InteractableChanged += OnInteractableChanged;
        }

        private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
        {
            // unfocus if dialog ends
            if ((args.PrevFlags & BlockOperations.DialogSystem) == BlockOperations.DialogSystem &&
                args.MayInteract(BlockOperations.None))
                Unfocus();
        }

        private void RefreshCurrentShot()
        {
            // Passes updateLogic true, so the context receives the same shot again.
            if (CurrentCamera != null)
                this.SwitchShot(CurrentCamera.ShotName, false, null, true);
        }

        private void UpdateScreenShotTextures(int width, int height)
        {
            if (_screenShotTexture != null)
                CreateScreenShotTexture(width, height);

            if (_screenShotBlurTexture != null)
                CreateScreenShotBlurTexture(width, height);
            
            Debug.Log ("CREATED RENDER TEXTURE FOR SCREENSHOT!");
        }

        private static void CreateScreenShotTexture(int width, int height)
        {
            Debug.Log ("CreateScreenShotTexture");
            // Uses a 24-bit depth buffer, clamped wrapping and no mipmaps. The blur texture below
            // uses the same settings.
            _screenShotTexture = new RenderTexture(width, height, 24);
            _screenShotTexture.name = "screenshot_default";
            _screenShotTexture.wrapMode = TextureWrapMode.Clamp;
            _screenShotTexture.useMipMap = false;
        }

        private static void CreateScreenShotBlurTexture(int width, int height)
        {
            Debug.Log ("CreateScreenShotBlurTexture");
            _screenShotBlurTexture = new RenderTexture(width, height, 24);
            _screenShotBlurTexture.name = "screenshot_blur";
            _screenShotBlurTexture.wrapMode = TextureWrapMode.Clamp;
            _screenShotBlurTexture.useMipMap = false;
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            // Turns the GUI audio listener back on while no shot is active. SetShot turns it off
            // again.
            Application.GuiSystem.SetAudioListenerEnable(true);

            // Deactivates before dropping the reference, so the outgoing scene's camera is not
            // left active.
            if (CurrentCamera != null)
                CurrentCamera.Deactivate();
            CurrentCamera = null;

            // The shots and the guide point at objects of the outgoing scene, so both are emptied.
            // Deactivated cameras are forgotten without being turned back on.
            shots.Clear();

            _shotGuide.Clear();

            _deactivatedCameras.Clear();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            SetComponentBehaviours(this);

            IdentifyShots();

            // setfirst shot without transition
            if (CurrentCamera == null || CurrentCamera.ShotName != request.TargetShot)
            {
                // Passing false keeps the initial placement from overwriting the context's current
                // shot. CurrentCamera is null after OnSceneChange, so this branch normally runs,
                // and an unknown TargetShot only logs an error.
                bool updateLogic = false;
                SwitchShot(request.TargetShot, false, null, updateLogic);
            }
        }

        /// <summary>
        /// Keeps the GUI camera running and has it clear to a solid colour, since nothing renders
        /// beneath it now. ActivateDeactivatedCameras sets it back to Depth.
        /// </summary>
        internal void DeactivateActiveCameras() {
            DeactivateActiveCameras("GuiCamera");
            Application.GuiSystem.GuiCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        internal void DeactivateActiveCameras(params string[] ignoreTags)
        {
            // Makes a nested call a no-op, so one ActivateDeactivatedCameras restores the first
            // set of cameras.
            if(_deactivatedCameras.Count > 0) return;
            
            UnityEngine.Object[] cams = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
            for (int i = 0; i < cams.Length; i++)
            {
                Camera cam = (Camera)cams[i];
                
                // Skips cameras that are already disabled, so reactivation never turns on a camera
                // that was off beforehand.
                if (!cam.enabled || ignoreTags.Contains(cam.tag)) continue;

                cam.enabled = false;
                
                // The camera's AudioListener, if it has one, is turned off together with the
                // camera.
                AudioListener listener = cam.GetComponent<AudioListener>();
                if(listener != null) listener.enabled = false;
                
                _deactivatedCameras.Add(cam);
            }
        }

        internal void ActivateDeactivatedCameras()
        {
            foreach (Camera cam in _deactivatedCameras)
            {
                cam.enabled = true;
                AudioListener listener = cam.GetComponent<AudioListener>();
                if(listener != null) listener.enabled = true;
            }
            _deactivatedCameras.Clear();

            // Restores Depth clearing so the GUI draws over the scene cameras again.
            if (Application.GuiSystem.GuiCamera.clearFlags != CameraClearFlags.Depth)
                Application.GuiSystem.GuiCamera.clearFlags = CameraClearFlags.Depth;
        }
        
        /// <summary>
        /// Disables every camera except those tagged GuiCamera or BgCamera, then registers one
        /// deactivated SceneCamera per shot name. Unity does not guarantee the order
        /// FindObjectsOfType returns, so when a name is declared twice, which identifier wins is
        /// unspecified. The others are only logged.
        /// </summary>
        internal void IdentifyShots()
        {
            shots.Clear();
            
            foreach (Camera camera in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
            {
                if (camera.tag == "GuiCamera" || camera.tag == "BgCamera") {
                    //do not touch GUI Cameras
                }
                else {
                    camera.enabled = false;
                }
            }
            
            ShotIdentifier[] identifiers = UnityEngine.Object.FindObjectsOfType<ShotIdentifier>();
            for (int i = 0; i < identifiers.Length; i++)
            {
                ShotIdentifier identifier = identifiers[i];
                if (identifier != null)
                {
                    if (!shots.ContainsKey(identifier.shotName))
                    {
                        SceneCamera shot = new SceneCamera(identifier);
                        if (shot.GameObject.tag != "GuiCamera" && shot.Camera != null)
                            shot.CullingMask &= ~(1 << LayerMask.NameToLayer("Gui"));
                        // Starts inactive. Only SetShot activates a shot.
                        shot.Deactivate();
                        shots.Add(identifier.shotName, shot);
                    }
                    else
                        {
                            Debug.LogWarning(string.Format ("The Shot '{0}' is declared more than once!", identifier.shotName));
                        }
                }
                else {}
            }
        }
        

        /// <summary>
        /// With tween, plays the current shot's transition clip to the target before switching.
        /// Tween reads CurrentCamera, so it needs an active shot. onComplete receives Success, or
        /// Failed for an unknown name.
        /// </summary>
        public void SwitchShot(string shot, bool tween = false, ApplicationActionCompleteCallback onComplete = null, bool updateLogic = true)
        {
			if (shots.ContainsKey(shot))
			{
                if (tween)
                    Tween(shot, onComplete, updateLogic);
                else {
                    // switch
                    SetShot(shot, updateLogic);
                    if(onComplete != null) onComplete(ApplicationActionResult.Success);
                }
			}
            else {
                Debug.LogError (string.Format ("SetShot: The Shot '{0}' could not be resolved!" , shot));
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
        }

        /// <summary>
        /// Ignores unknown shots without a message. The spawn point is the TriggerSpawnPoint whose
        /// Trigger is the given object, and the context is always updated.
        /// </summary>
        public void ShotChangeTriggered(string shot, GameObject trigger)
        {
			if (shots.ContainsKey(shot))
			{
				TriggerSpawnPoint point = Application.SceneManager.FindBehaviour<TriggerSpawnPoint>((sp => sp.Trigger == trigger));

				SetShot(shot, true, point);
			}
        }
        
        /// <summary>
        /// Switches immediately, then runs the new camera's default animation asynchronously.
        /// onComplete is passed to that animation.
        /// </summary>
        public void PlayShotAnimation(string shot, ApplicationActionCompleteCallback onComplete = null, bool updateLogic = true)
        {
			if (shots.ContainsKey(shot))
			{
				SetShot(shot, updateLogic);

				Application.RunAsync(CurrentCamera.PlayDefaultAnimation(onComplete));
			}
        	else {
                Debug.LogWarning(string.Format("The Shot '{0}' could not be resolved", shot));
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }

        }

		#region Tweening

        private void Tween(string targetShot, ApplicationActionCompleteCallback onComplete, bool updateLogic)
        {
            // The clip comes from the current shot's identifier for this target. SetShot runs only
            // in the animation callback, so the old camera stays active while the clip plays, and
            // Success is reported whatever result the animation gives.
            AnimationClip aniClip = CurrentCamera.Identifier.GetAnimationForTargetShot(targetShot);

            if (aniClip != null)
                Application.RunAsync(CurrentCamera.PlayAnimation(aniClip.name, true, delegate(ApplicationActionResult result) {
                    // set cam to new active state
                    SetShot(targetShot, updateLogic);

                    if (onComplete != null) onComplete(ApplicationActionResult.Success);
				}));
            else // switch immediately if no animation present
            {
				SetShot(targetShot, updateLogic);
                if (onComplete != null) onComplete(ApplicationActionResult.Success);
            }
        }

		#endregion

        /// <summary>
        /// Always runs the same order: deactivate the old camera, activate the new one, notify
        /// listeners, rebuild the guide, spawn the avatar, then update the context.
        /// </summary>
        private void SetShot(string targetShot, bool updateLogic, ISpawnPoint spawnPoint = null)
        {
            // An empty string means there was no previous shot. The spawn-point search then looks
            // for a FromShot of "".
            string prevShot = "";

            if (CurrentCamera != null)
            {
                prevShot = CurrentCamera.ShotName;
                CurrentCamera.Deactivate();
            }

            _shotGuide.Clear();

            Application.GuiSystem.SetAudioListenerEnable(false);

            // The indexer throws for an unknown name, which is why every caller checks ContainsKey
            // first.
            CurrentCamera = shots[targetShot];
            CurrentCamera.Activate(Application.Config.GetCurrentAspectRatio());

            // Listeners see the new CurrentCamera before the guide is rebuilt and before the
            // avatar is spawned.
            RaiseShotChanged(CurrentCamera);

            _shotGuide.Rebuild(Application.FilterManager);

            SpawnCharacter(prevShot, targetShot, spawnPoint);

            // Set Context State
            if (Context != null && updateLogic)
            {
                Context.SetCurrentShot(targetShot);
            }
        }

        /// <summary>
        /// Does nothing when there is no context or when GUI interaction is blocked. Without an
        /// explicit point it looks for a ShotSpawnPoint for this pair, so a switch from "A" to "B"
        /// needs FromShot A and ToShot B. Shot changes count as blocked until the avatar's SpawnAt
        /// callback fires.
        /// </summary>
        private void SpawnCharacter(string fromShot, string toShot, ISpawnPoint spawnPoint)
        {
            if (Context == null) return;
            if (!Control.MayInteract(BlockOperations.Gui)) return;

            if (spawnPoint == null)
                spawnPoint = Application.SceneManager.FindBehaviour<ShotSpawnPoint>(
                    sp => sp.FromShot == fromShot && sp.ToShot == toShot);
            
            if (this.CurrentAvatar != null && spawnPoint != null)
            {
                _shotChangeBlocked = true;
                CurrentAvatar.SpawnAt(spawnPoint, result => _shotChangeBlocked = false);
            }
        }
        
        private void RaiseShotChanged(SceneCamera newShot)
        {
            ShotChanged.Invoke(newShot);
        }
        
        public void PlayAnimation(string name, ApplicationActionCompleteCallback onComplete = null)
        {
            // Throws when no shot is active, unlike the switch methods, which report failure
            // through the callback.
            if (CurrentCamera != null)
                Application.RunAsync(CurrentCamera.PlayAnimation(name, false, onComplete));
            else throw new Exception("no active Camera");
        }


		#region Shot/Character Focus



		public delegate void ShotChangedEventHandler(SceneCamera newShot);
        public delegate void TargetChangedEventHandler(string target, float zoom, float pan, float duration);

		/// <summary>
		/// Sets an additional Focus-Target offset for the currently active shot.
		/// </summary>
		/// <param name="target">Name of the Target - Usually handled as an environment object identifier.ID</param>
		/// <param name="zoom">Relative movement towards the combination of both targets</param>
		/// <param name="pan">Relative movement towards the target, going from character to target</param>
		/// <param name="duration">Duration the focus switch may take</param>
		public void Focus(string target, float zoom, float pan, float duration)
		{
            if (TargetChanged != null)
                TargetChanged.Invoke(target, zoom, pan, duration);
		}

		/// <summary>
		/// Resets the Focus offset to its original position.
		/// </summary>
		public void Unfocus()
		{
            if (TargetChanged != null)
                TargetChanged.Invoke(string.Empty, 0, 0, 1);
		}

        #endregion

        #region ShotScreenshot

        /// <summary>
        /// Created at the current screen size on first read. The texture is static, so every caller
        /// shares it.
        /// </summary>
        public static RenderTexture ScreenShotTexture
        {
            get
            {
                if (_screenShotTexture == null)
                    CreateScreenShotTexture(Screen.width, Screen.height);
                return _screenShotTexture;
            }
        }

        public static RenderTexture ScreenShotBlurTexture
        {
            get {
                if (_screenShotBlurTexture == null)
                    CreateScreenShotBlurTexture(Screen.width, Screen.height);
                return _screenShotBlurTexture;
            }
        }

        /// <summary>
        /// Falls back to the GUI camera when there is no shot or the shot's camera is disabled, for
        /// example after DeactivateActiveCameras.
        /// </summary>
        private GameObject GetScreenShotCamera() {
            if(CurrentCamera == null || !CurrentCamera.Camera.enabled)
                return Application.GuiSystem.GuiCamera.gameObject;
            return CurrentCamera.Camera.gameObject;
        }

        /// <summary>
        /// Activates Screenshot mode on the current camera to capture a screenshot.
        /// </summary>
        /// <returns>
        /// The screen shot component instance that may be used to scope the received textures by reference.
        /// </returns>
        /// <param name='callback'>
        /// The callback that is expected to return the RenderTexture
        /// </param>
        public ScreenShot ScreenShot(Action<RenderTexture> callback, bool blur = false, int iterations = 3, float blurSpread = 0.6f)
        {
            // the Shots will likely have non-overlapping culling masks and disabled cameras!
            // we need to find the next camera that perfectly displays the background
            GameObject camObject = GetScreenShotCamera();

            Debug.Log("Screenshot requested on cam + " + camObject.name + "!");
            // Reuses any ScreenShot component already on the camera, so a new request replaces the
            // previous request's settings and callback.
            ScreenShot ssComponent = camObject.GetComponent<ScreenShot>();
            if (ssComponent == null)
                ssComponent = camObject.AddComponent<ScreenShot>();
            
            // SHOT HAS TO BE PERFECT!
            ssComponent.blur = blur;
            ssComponent.blurIterations = iterations;
            ssComponent.blurSpread = blurSpread;
            ssComponent.OnScreenShot = callback;
            
            // The settings are assigned before enabling, so the component is enabled already
            // configured.
            ssComponent.enabled = true;

            return ssComponent;
        }

        #endregion
        
        #region Release Textures

        internal void ReleaseScreenShotTextures()
        {
            // These reads go through the lazy properties, so a texture that doesn't exist is
            // created first and then released.
            if(ScreenShotTexture != null)
                ScreenShotTexture.Release();
            
            if(ScreenShotBlurTexture != null)
                ScreenShotBlurTexture.Release();
        }
        
        #endregion

        //Update_Luafication, RemoveCurrentAvatarCommand
        internal void KillCam()
        {
            // Drops the reference without calling Deactivate, so the next SetShot finds no
            // previous shot to deactivate.
            CurrentCamera = null;
        }

        //Update_Luafication, for camera manager (removed from cvenvironemnt not access from deprecated script any more .lua only)
		internal Vector3 GetDefaultCameraTarget()
		{
            // Returns the origin when there is no avatar, which includes the loading state.
            // Otherwise the avatar's focus position is passed through the shot guide.
            if (CurrentAvatar == null)
				return Vector3.zero;

            return _shotGuide.Update(CurrentAvatar.GetFocusPosition());
		}
    }
}
