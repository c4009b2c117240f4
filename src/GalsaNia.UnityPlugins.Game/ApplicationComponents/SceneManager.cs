/*
 * Drives Unity scene loading for the game and keeps a per-scene index of scene objects, attachment
 * targets and navigation portals. ChangeSceneAsync is the single pipeline: it raises the request
 * event and waits for exit actions, may clear to an empty level, and loads the target level. It
 * then preloads animations and facial-expression data under a per-frame time budget, rebuilds the
 * object index from SceneObjectIdentifier components and initializes each object from its
 * persistence state. Last, it hands the scene to the logic context and waits for enter actions.
 * IsLoading stops changes from overlapping, and CurrentStatus names the running step. The lookup
 * methods find live scene objects from an asset's current location, and the navigation methods
 * build NavMesh paths and rank off positions for characters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.StateChart;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// The object index it holds is rebuilt on every load, so lookups reflect the scene most
    /// recently passed through IdentifySceneObjects.
    /// </summary>
    public class SceneManager : AbstractApplicationComponent
    {
        #region instance variables

        #region sceneobjects

        /// <summary>
        /// id to object
        /// </summary>
        private SceneObjectMap _sceneObjects;
        /// <summary>
        /// Filled from every AttachmentTargetIdentifier found when a scene loads;
        /// GetAttachmentTarget searches it linearly by Identifier.
        /// </summary>
        private List<AttachmentTargetIdentifier> _attachmentTargets;
        /// <summary>
        /// One ScenePortal per OffMeshLink found at load; FindPath hands this list to Path.Create
        /// so paths can use the links.
        /// </summary>
        private List<ScenePortal> _portals;
        #endregion

        #region Settings

        /// <summary>
        /// When true the change ends with Context.GoToScene; when false only the game state's scene
        /// id and shot are set. Defaults to true.
        /// </summary>
        public bool SendLogicEnter { get; set; }
        /// <summary>
        /// When true, animations are unloaded and the level named 'empty' is loaded before the
        /// target level. Defaults to false.
        /// </summary>
        public bool ClearScenesBeforeChange { get; set; }
        public bool ShowBusyViewOnLoad { get; set; }
        /// <summary>
        /// Gates the call to PreloadAnimationsAsync during a change. Defaults to true.
        /// </summary>
        public bool PreloadAnimations { get; set; }
        /// <summary>
        /// When true every animation of every configured controller state is made permanent and
        /// loaded, not only those flagged Preload or listed as sequence start animations. Defaults
        /// to true.
        /// </summary>
        public bool PreloadAllAnimations { get; set; }
        #endregion

        #region status
        /// <summary>
        /// Name of the step ChangeSceneAsync is on, or 'Idle' outside a change; most steps set it
        /// and then yield one frame before doing their work.
        /// </summary>
        public string CurrentStatus { get; private set; }
        /// <summary>
        /// Measures a whole change, from the start of ChangeSceneAsync to input unblocking, and is
        /// reset at each new change.
        /// </summary>
        public Stopwatch LastLoadTime { get; private set; }
        public bool HasError { get; private set; }
        /// <summary>
        /// True from the start of ChangeSceneAsync until its end or its missing-scene exit; a call
        /// made while it is true logs a warning and returns at once.
        /// </summary>
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Empty while a change runs; set to the target scene id only after the logic enter step.
        /// </summary>
        public string LoadedScene { get; private set; }
        /// <summary>
        /// First SceneSettings behaviour found in the newly activated scene, or null when the scene
        /// has none.
        /// </summary>
        public SceneSettings CurrentSceneSettings { get; private set; }
        #endregion

        #region events
        /// <summary>
        /// Shared by SceneChangeRequested and SceneChangeComplete: handlers get a fresh
        /// SceneChangeActions, and the change polls its IsDone once per frame before going on.
        /// </summary>
        public delegate void SceneChangeActionHandler(SceneChangeRequest request, SceneChangeActions actions);
        public EventUtil<SceneChangeActionHandler> SceneChangeRequested = new EventUtil<SceneChangeActionHandler>();

        public delegate void SceneChangeHandler(SceneChangeRequest request);
        /// <summary>
        /// Raised after exit actions finish and before any level is unloaded or loaded.
        /// </summary>
        public EventUtil<SceneChangeHandler> SceneChange = new EventUtil<SceneChangeHandler>();

        /// <summary>
        /// Raised once the new scene's objects are identified and initialized, before the logic
        /// context enters the scene.
        /// </summary>
        public EventUtil<SceneChangeHandler> SceneChanged = new EventUtil<SceneChangeHandler>();
        /// <summary>
        /// Raised last, after the logic step, with the enter actions that must finish before input
        /// is unblocked.
        /// </summary>
        public EventUtil<SceneChangeActionHandler> SceneChangeComplete = new EventUtil<SceneChangeActionHandler>();

        private HashSet<AutoAnimationItem> preloadAnimations = new HashSet<AutoAnimationItem>();

        #endregion

        #endregion

        /// <summary>
        /// Sets the defaults: logic enter on, no clearing pass, animation preloading on for all
        /// animations, status 'Idle' and no loaded scene.
        /// </summary>
        public SceneManager(AbstractGameApplication application)
            : base(application)
		{
            _sceneObjects = new SceneObjectMap(this);
            _attachmentTargets = new List<AttachmentTargetIdentifier>();
            _portals = new List<ScenePortal>();
            LastLoadTime = new Stopwatch();
            SendLogicEnter = true;
            ClearScenesBeforeChange = false;
            ShowBusyViewOnLoad = false;
            HasError = false;
            IsLoading = false;
            PreloadAnimations = true;
            PreloadAllAnimations = true;
            this.CurrentStatus = "Idle";
            CurrentSceneSettings = null;
            LoadedScene = "";
		}

        #region scene change

        private void RaiseSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
            SceneChangeRequested.Invoke(request, actions);
        }

        private void RaiseSceneChange(SceneChangeRequest request)
        {
            SceneChange.Invoke(request);
        }

        private void RaiseSceneChanged(SceneChangeRequest request)
        {
            SceneChanged.Invoke(request);
        }

        private void RaiseSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
        {
            SceneChangeComplete.Invoke(request, actions);
        }

		public void ChangeScene(SceneChangeRequest request)
        {
			// The coroutine is started and not awaited, so this returns before the change runs;
			// IsLoading and the events show its progress.
			Application.RunAsync(ChangeSceneAsync(request));
		}

        /// <summary>
        /// Returns all SceneObjects in the currently active scene.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SceneObjectBase> GetAllObjects()
        {
            // _sceneObjects maps asset id to a map keyed by location id; flattening both levels
            // and applying Distinct returns an object stored under several keys only once.
            return 
                (from locationMap in _sceneObjects.Values
                from scripting in locationMap.Values
                select scripting).Distinct();
        }

        /// <summary>
        /// Returns the interactable SceneObjects of the current scene and shot.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LogicSceneObjectBase> GetInteractableObjects()
        {
            // Runs lazily, reading the current scene and shot when enumeration starts. Each key is
            // resolved first as an item, then as a character; keys that resolve to neither, or to
            // an asset that is not pickable, are skipped.
            string currentScene = Context.GameState.GetCurrentSceneId();
            string currentShot = Context.GameState.GetCurrentShot();
            foreach( var locationMap in _sceneObjects ) 
            {
                ItemAsset item = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(locationMap.Key);
                if (item == null) item = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(locationMap.Key);
                if (item == null || !item.IsPickable())
                    continue;

                string itemsCurrentLocationId = item.CurrentState.CurrentLocation;
                // The 'inactive' location is accepted only for a party member whose state places
                // it in the current scene, and only when an object is stored under that location
                // key.
                if (itemsCurrentLocationId == "inactive") {
                    if (!Context.Party.IsCharacterInParty(item.Id))
                        continue;
                    if (item.CurrentState.CurrentScene != currentScene)
                        continue;
                    if (!locationMap.Value.ContainsKey(itemsCurrentLocationId))
                        continue;

                    // The as cast gives null when the stored object is not a LogicSceneObjectBase,
                    // so the sequence can contain null entries.
                    yield return locationMap.Value[itemsCurrentLocationId] as LogicSceneObjectBase;
                    continue;
                }

                // Any other location must exist as a Location asset that contains the current
                // scene and shot; e.g. an item in location L yields only while
                // L.HasLocation(scene, shot) is true and an object is stored under L's id.
                Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(itemsCurrentLocationId);
                if (location == null)
                    continue;

                if (!location.HasLocation(currentScene, currentShot))
                    continue;

                if (!locationMap.Value.ContainsKey(location.Id))
                    continue;

                yield return locationMap.Value[location.Id] as LogicSceneObjectBase;
            }
        }

        /// <summary>
        /// Returns the SceneObject for the given scene object id, in the current scene 
        /// or null, in case the object can't be found.
        /// </summary>
        /// <param name="sceneObjectId"></param>
        /// <returns></returns>
        public SceneObjectBase GetObject(string sceneObjectId)
        {
            // An empty id returns null without lookup. Character ids are checked before item ids,
            // and ids that are neither are looked up under an empty location.
            if (sceneObjectId == "")
                return null;

            // first, check if there a character with this id:
            Character c = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(sceneObjectId);
            if (c != null)
                return GetCharacter(c);

            ItemAsset i = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(sceneObjectId);
            if (i != null)
                return GetItem(i);

            // fallback to scripting component:
            return _sceneObjects.Find(sceneObjectId, "");
        }

        /* --- Item --- */
        public SceneItem GetItem(string itemId)
        {
            ItemAsset item = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(itemId);
            if (item == null)
                return null;

            // Lookup uses the item's current location, so an object registered under another
            // location is not found; an unknown id returns null.
            return _sceneObjects.Find(itemId, item.CurrentState.CurrentLocation) as SceneItem;
        }
        public SceneItem GetItem(ItemAsset item)
        {
            return _sceneObjects.Find(item.Id, item.CurrentState.CurrentLocation) as SceneItem;
        }

        /* --- Character --- */
        public SceneCharacter GetCharacter(string characterId)
        {
            Character character = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(characterId);
            if (character == null)
                return null;

            return _sceneObjects.Find(character.Id, character.CurrentState.CurrentLocation) as SceneCharacter;
        }

        public AttachmentTargetIdentifier GetAttachmentTarget(string targetId)
        {
            // Returns the first target with a matching Identifier, or null when there is none.
            return _attachmentTargets.Find((target)=>(target.Identifier == targetId));
        }

        public SceneCharacter GetAvatarCharacter()
        {
            // Returns null when there is no context or no current character.
            if (Context != null && Context.CurrentCharacter != null)
                return GetCharacter(Context.CurrentCharacter);
            
            return null;
        }

        public SceneCharacter GetCharacter(Character character)
        {
            return _sceneObjects.Find(character.Id, character.CurrentState.CurrentLocation) as SceneCharacter;
        }

        /// <summary>
        /// The core scene change function, executes the complete process.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public IEnumerator ChangeSceneAsync(SceneChangeRequest request)
        {
            // Only one change may run at a time; a second request is dropped, not queued.
            if (IsLoading)
            {
                UnityEngine.Debug.LogWarning("[SceneChange] already loading a scene!!!");
                yield break;
            }
            if (Context!=null)
            {
                // The busy view is shown only with a context, and both exits hide it under the
                // same condition.
                Application.BusyView.Show(BusyView.Cause.LoadingScene);
            }

            IsLoading = true;
            LastLoadTime.Reset();
            LastLoadTime.Start();
            if (Context != null)
            {
                // Any FromSceneId set by the caller is replaced here by the logic scene id, or by
                // 'unknown' when there is no context.
                request.FromSceneId = Context.GameState.GetCurrentSceneId();
            }else{
                request.FromSceneId = "unknown";
            }

            UnityEngine.Debug.Log("[SceneChange] scene change requested from '" + request.FromSceneId + "' to '" + request.TargetSceneId + "' shot: " + request.TargetShot+")");
            LoadedScene = "";

            // Interaction stays blocked until step 9; the missing-scene exit also unblocks it.
            if (Control != null)
                Control.BlockInteraction(BlockOperations.SceneChange);
            

            // 1. run actions before the actual change
            CurrentStatus = "ExitActions";
            yield return null;

            SceneChangeActions exitActions = new SceneChangeActions();
            // Handlers can hand work to exitActions; the loop below polls it once per frame after
            // the optional fade wait.
            RaiseSceneChangeRequested(request, exitActions);

            // apply the specified ExitFadeTime if the application is not paused
            if (!Application.Paused && request.ExitFadeTime > 0f)
            {
                // A paused application or an ExitFadeTime of zero or less skips this wait.
                yield return new WaitForSeconds(request.ExitFadeTime);
            }

            // wait for all exit actions
            while (!exitActions.IsDone())
                yield return null;


            // 2. trigger the event
            CurrentStatus = "SceneChangeEvent";
            yield return null;

            // Shows the app rater's like notification only when the target is one specific scene
            // and the rater exists and is enabled.
            if (Application.AppRater != null && Application.AppRater.Enabled)
            {
                if (request.TargetSceneId == "scenes_e01c04_school_librarylight")
                {
                    Application.AppRater.ShowLikeNotification();
                }
            }

            // Raised once exit actions are done, before the old level is torn down.
            RaiseSceneChange(request);

            // 2-b start a timer so we can measure the scene loading time:
            Stopwatch sw = new Stopwatch();
            sw.Start();

            UnityEngine.Debug.Log("[SceneChange] Changining level ...");
            // Optional clearing pass: unload controller animations, load the 'empty' level, wait
            // one second and force a collection, so the old scene's assets can be released before
            // the target loads.
            if (ClearScenesBeforeChange)
            {
                UnityEngine.Debug.Log("[SceneChange] Unloading animations ...");
                CurrentStatus = "UnloadingAnimations";
                yield return null;

                /* Unload Animations */
                yield return Application.RunAsync(UnloadAnimationsAsync());

                UnityEngine.Debug.Log("[SceneChange] ... animations unloaded");

                /* Clear Scene */
                CurrentStatus = "ClearingScene";
                yield return null;

                UnityEngine.Debug.Log("[SceneChange] clearing scene ...");
                yield return UnityEngine.Application.LoadLevelAsync("empty");

                UnityEngine.Debug.Log("[SceneChange] ... scene cleared!");

                CurrentStatus = "SceneCleared!";
                yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
                MemoryUtil.ForceGarbageCollection("scene cleared");
            }

            // 4. load the level 
            CurrentStatus = "LoadingScene";
            yield return null;

            UnityEngine.Debug.Log("[SceneChange] loading level ...");
            AsyncOperation levelLoader = UnityEngine.Application.LoadLevelAsync(request.TargetSceneId);
            // A null loader is treated as a missing scene: the block, busy view and IsLoading are
            // undone and the coroutine ends without raising SceneChanged or SceneChangeComplete.
            if (levelLoader == null)
            {
                UnityEngine.Debug.LogError("Scene '" + request.TargetSceneId + "' does not exist!");
                if (Control != null)
                    Control.UnblockInteraction(BlockOperations.SceneChange);
                if (Context != null)
                    Application.BusyView.Hide(BusyView.Cause.LoadingScene);
                IsLoading = false;
                yield break;
            }

            yield return levelLoader;
            UnityEngine.Debug.Log("[SceneChange] ... level loaded!");

            // sw covers only the level load, while LastLoadTime covers the whole pipeline.
            sw.Stop();
            UnityEngine.Debug.Log("[SceneChange] ... level changed in " + sw.ElapsedMilliseconds + " ms!");

            CurrentStatus = "SceneLoaded";
            yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(10));

            if (Application.ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("scene loaded");

            CurrentStatus = "Activating scene!";
            yield return null;

			// Activation is allowed, then isDone is polled each frame so the new scene's objects
			// exist before the lookups below.
			levelLoader.allowSceneActivation = true;
			while(!levelLoader.isDone)
				yield return null;

            if(Application.ForceGarbageCollector) 
                MemoryUtil.ForceGarbageCollection("scene activated");

            // find the SceneSettings of the new scene
            CurrentSceneSettings = FindBehaviour<SceneSettings>();

			CurrentStatus = "ResourceMangerUpdate";
			yield return null;

            // 5.1 update the local components which live accross scene changes
            SetComponentBehaviours(Application.ResourceManager);
            SetComponentBehaviours(Application.GuiSystem);
			SetComponentBehaviours (Application.QualityManager);

			CurrentStatus = "PreloadingAnimations";
			yield return null;

			if (PreloadAnimations) {
                yield return Application.RunAsync(PreloadAnimationsAsync());
			}

            MemoryUtil.ForceGarbageCollection("animations preloaded");

            // load FacialExpressions
            // facialexpressions load their emotion data and every StartState preloaded animations have to already bee in memory
            CurrentStatus = "LoadingEmotions";
            yield return null;

            // Runs after animation preloading because facial expressions need their start-state
            // animations already in memory.
            yield return Application.RunAsync(LoadEmotionsAsync());

			
			// Update SceneManager for logic (and use it)
			CurrentStatus = "IdentifySceneObjects";
			yield return null;

            // Every CharacterOffPosition has its child NavMeshObstacle switched off at load;
            // EnableObstacle turns one back on.
            foreach(var op in UnityEngine.Object.FindObjectsOfType<CharacterOffPosition>()) {
                DisableObstacle(op);
            }

			// 5.2 update the SceneObjects of the scene
			// 5.2.1 identify scene objects since they are needed by 5.2.2	
			List<SceneObjectBase> newSceneObjects = IdentifySceneObjects(request.TargetSceneId);
            SetComponentBehaviours(this);

            // 5.2.2 update sceneobjects which might act upon other scene objects
            InitializeSceneObjects(newSceneObjects, request.TargetSceneId);

			CurrentStatus = "SceneChangedEvent";
			yield return null;

            

            // 6.1 trigger the event
            RaiseSceneChanged(request);

            // 6.2 run engine part
            CurrentStatus = "LogicEnter";
            yield return null;
            // Without a context the logic step and busy-view hide are skipped. An unknown target
            // scene id leaves the game state unchanged but still hides the busy view.
            if (Context != null)
            {
                Scene targetScene = PoolManager.Instance.GetPool<ScenePool>().GetTypedAssetById(request.TargetSceneId);
                if (targetScene != null) {
                    if (SendLogicEnter) 
                    {
                        // GoToScene lets the logic run its scene entry; the else branch only
                        // records scene and shot.
                        Context.GoToScene(targetScene, request.TargetShot );
                    }else{
                        Context.GameState.SetCurrentSceneId(targetScene.Id);
                        Context.GameState.SetCurrentShot(request.TargetShot);
                    }
                }
                UnityEngine.Debug.Log("[SceneChange] Logic scene change complete");
                Application.BusyView.Hide(BusyView.Cause.LoadingScene);
            }
            

            /* --- 7. Spawn Characters --- */
            LoadedScene = request.TargetSceneId;
		
			CurrentStatus = "SpawnCharacter";
            
            /* --- 8. Run Post Actions --- */
            CurrentStatus = "EnterActions";
            // Handlers of SceneChangeComplete can add enter work; input stays blocked and
            // IsLoading stays true until it is done.
            SceneChangeActions enterActions = new SceneChangeActions();
            RaiseSceneChangeComplete(request, enterActions);
            while (!enterActions.IsDone())
                yield return null;
            UnityEngine.Debug.Log("[SceneChange] enter actions complete");

            /* --- 9. Unblock Input --- */
            if (Control != null)
                Control.UnblockInteraction(BlockOperations.SceneChange);

            LastLoadTime.Stop();
            UnityEngine.Debug.Log("[SceneChange] game scene change complete in " + LastLoadTime.ElapsedMilliseconds + " ms!");

            CurrentStatus = "Idle";
            // Cleared last, so a new change is accepted only after input is unblocked.
            IsLoading = false;
        }

        #endregion

        #region animations&emotions

        /// <summary>
        /// Unloads every animation of every configured controller state, yielding a frame whenever
        /// more than FrameLoadDuration milliseconds have passed since the last yield, then clears
        /// the resource manager's animations.
        /// </summary>
        private IEnumerator UnloadAnimationsAsync()
        {
            Stopwatch frameTimer = new Stopwatch();
            frameTimer.Start();

            foreach(var controller in UnityEngine.Object.FindObjectsOfType<AbstractAutoAnimationController>())
            {
                if( controller.Config == null )
                    continue;

                foreach(var state in controller.Config.States)
                {
                    foreach(var animation in state.Animations)
                    {
                        // unload the animation
                        animation.Unload();
                        // yield, if we're out of time
                        if( frameTimer.ElapsedMilliseconds > Application.FrameLoadDuration )
                        {
                            yield return null;
                            // don't measure the time it took to return to us
                            frameTimer.Reset();
                            frameTimer.Start();

                        }
                    }
                }
            }
            
            Application.ResourceManager.ClearAnimations();
            yield return null;
        }

        /// <summary>
        /// Triggers the preloading of animations setting them to be permanent (not affected by resource garbage collection).
        /// </summary>
        /// <returns>The animations async.</returns>
        protected virtual IEnumerator PreloadAnimationsAsync()
        {
            // Counts only Load calls that return true, for the log line at the end.
            int loads = 0;
            Stopwatch sw = new Stopwatch();
            Stopwatch activateLoadTimer = new Stopwatch();
            
            	UnityEngine.Debug.Log("[SceneChange] preloading animations ...");
            sw.Start();
            activateLoadTimer.Start();

            /*
             * For preloading we want all (AbstractAutoAnimationController) scripts to add their
             * AutoAnimationItems (anims) to their ResourceManager and set that anim to be PERPETUAL (not affected garbagecollection).
             */

            foreach (var controller in UnityEngine.Object.FindObjectsOfType<AbstractAutoAnimationController>()) {

                // AssetController dont have a config to work with .. so skip them
                if (controller.Config == null)
                    continue;

                // Its AssetId keys the loaded chapter's preload tables for both filters below.
                SceneObjectIdentifier sceneObjectIdentifier = controller.GetComponent<SceneObjectIdentifier>();
                
                foreach (var state in controller.Config.States) {

                    // a state is a preload state if its name is also in the collection of preload states
                    bool isPreloadState = IsPreloadState(sceneObjectIdentifier.AssetId, state.name);
                    
                    foreach (var anim in state.Animations) {

                        // if the animation is not special (in a special state/sequence)
                        // and does not have a preload, skip loading it
                        if (!anim.Preload && !PreloadAllAnimations && !IsSequenceStartAnimation(sceneObjectIdentifier.AssetId, anim.name))
                            continue;
                        
                        // load the animation and set it to be permanent
                        anim.SetPermanent();
                        
                        if (anim.Load())
                            loads += 1;

                        // Once any animation of the state passes the filter, the state is handled
                        // as a preload state, so the second pass below also runs for it.
                        isPreloadState = true;

                        // stop loading if we're out of time
                        if (activateLoadTimer.ElapsedMilliseconds > Application.FrameLoadDuration) {
                            yield return null;
                            // reset and don't measure the time it took us to return to us!
                            activateLoadTimer.Reset();
                            activateLoadTimer.Start();
                        }
                    }

                    if (!isPreloadState)
                        continue;

                    // Second pass: loads the state's RandomPlay animations, skipping one only when
                    // it reports both IsLoaded and IsLoading; it uses the same time budget.
                    foreach (var anim in state.Animations)
                    {
                        if (!anim.RandomPlay || (anim.IsLoaded && anim.IsLoading))
                            continue;

                        if (anim.Load())
                            loads += 1;

                        // stop loading if we're out of time
                        if (activateLoadTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                        {
                            yield return null;
                            // reset and don't measure the time it took us to return to us!
                            activateLoadTimer.Reset();
                            activateLoadTimer.Start();
                        }
                    }
                }
            }

            // preload all animation from SequencePlayers asset that are used in the Scene 
            if (Context!=null && Context.SequencePlayer.IsActive)
            {
                (Context.SequencePlayer as UnitySequencePlayer).PreloadActiveSequence();
            }

            // all AssetControllers again .. to start the loading
            var behaviours = UnityEngine.Object.FindSceneObjectsOfType(typeof(AbstractAutoAnimationController));
            // Every controller gets PreloadComplete, including those without a config that the
            // loops above skipped.
            for (int i = 0; i < behaviours.Length; i++) {
                AbstractAutoAnimationController asset = (AbstractAutoAnimationController)behaviours[i];
                asset.PreloadComplete();
            }

            sw.Stop();
            UnityEngine.Debug.Log("[SceneChange] ... preloaded " + loads + " animations in " + sw.ElapsedMilliseconds + " ms.");
        }

        /// <summary>
        /// Loads emotion data for every FacialExpressionController in the scene, one controller
        /// after another.
        /// </summary>
        private IEnumerator LoadEmotionsAsync() 
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            
            var modules = UnityEngine.Object.FindObjectsOfType(typeof(FacialExpressionController));
            for (int i = 0; i < modules.Length; i++) 
            {
                FacialExpressionController module = (FacialExpressionController)modules [i];
                if (module == null)
                    continue;

                // Safety - gesturemodules have to fit an max frame load and be postproccessed by the GC afterwards
				IEnumerator e = (module as FacialExpressionController).AsyncAwake(sw, Application.FrameLoadDuration, Application.ForceGarbageCollector);
				// Each module's AsyncAwake enumerator is stepped here and every value it yields is
				// passed on, so waits inside it pause this coroutine; every module gets the same
				// stopwatch and frame budget.
				while(e.MoveNext()) 
                {
					yield return e.Current;
				}
            }
        }
        
        /// <summary>
        /// True when the loaded chapter's PreloadAnimations table lists animName for this asset id;
        /// an id missing from the table gives false.
        /// </summary>
        private bool IsSequenceStartAnimation(string charId, string animName)
        {
            HashSet<string> anims;

            if (Application.ChapterLoader.LoadedChapter.PreloadAnimations.TryGetValue(charId, out anims))
                return anims.Contains(animName);

            return false;
        }

        /// <summary>
        /// True when the loaded chapter's PreloadVisualStates table lists visualState for this
        /// asset id; an id missing from the table gives false.
        /// </summary>
        private bool IsPreloadState(string charId, string visualState)
        {
            HashSet<string> states;

            if (Application.ChapterLoader.LoadedChapter.PreloadVisualStates.TryGetValue(charId, out states))
                    return states.Contains(visualState);

            
            return false;
        }

        #endregion 

        #region behaviour lookups

        /// <summary>
        /// Returns the behaviour found for the given condition, otherwise
        /// the fallback.
        /// </summary>
        /// <returns>The behaviour.</returns>
        /// <param name="condition">Condition.</param>
        public T FindBehaviour<T>(ScriptCondition<T> condition) where T : Behaviour
        {
            // Returns the first behaviour of type T, in FindObjectsOfType order, for which
            // condition holds, or null when none does.
            var enumerator = UnityEngine.Object.FindObjectsOfType(typeof(T));
            foreach (var element in enumerator)
            {
                T b = (T)element;
                if (condition(b))
                {
                    return b;
                }
            }
            
            return default(T);
        }

        /// <summary>
        /// Returns the first behaviour of type T found, or null when there is none; with several in
        /// the scene, this code does not choose which comes first.
        /// </summary>
        public T FindBehaviour<T>() where T : Behaviour
        {
            var enumerator = UnityEngine.Object.FindObjectsOfType(typeof(T));
            foreach (var element in enumerator)
            {
                T b = (T)element;
                return b;
            }
            
            return default(T);
        }

        public delegate bool ScriptCondition<T>( T script ) where T : Behaviour;
        /// <summary>
        /// Lazy: the search runs when enumeration starts and runs again on each enumeration.
        /// </summary>
        public IEnumerable<T> FindBehaviours<T>(ScriptCondition<T> condition) where T : Behaviour
        {
            var enumerator = UnityEngine.Object.FindObjectsOfType<T>();
            foreach (var element in enumerator)
            {
                T script = element;
                if (condition(script))
                    yield return script;
            }
        }
		#endregion

        /// <summary>
        /// After the base handling, drops the old scene's object index, attachment targets and
        /// portals.
        /// </summary>
        public override void OnSceneChange (SceneChangeRequest request)
		{
			base.OnSceneChange (request);
            _sceneObjects.Destroy();
            _attachmentTargets.Clear();
            _portals.Clear();
		}
		
        #region scene object lookups

        /// <summary>
        /// Rebuilds attachment targets, portals and the object index from the activated scene, and
        /// returns the newly inserted objects for InitializeSceneObjects.
        /// </summary>
        private List<SceneObjectBase> IdentifySceneObjects(string targetSceneId)
        {
            _attachmentTargets.Clear();
            _attachmentTargets.AddRange(UnityEngine.Object.FindObjectsOfType<AttachmentTargetIdentifier>());

            _portals.Clear();
            foreach (UnityEngine.OffMeshLink link in UnityEngine.Object.FindObjectsOfType<UnityEngine.OffMeshLink>())
                _portals.Add(new ScenePortal(link));

            _sceneObjects.Clear();
            List<SceneObjectBase> sceneObjects = new List<SceneObjectBase>();
            // Identifiers whose AssetId resolves to an ItemAsset are inserted together with that
            // item, all others by identifier alone; the returned list holds inserted objects in
            // find order.
            var enumerator = UnityEngine.Object.FindObjectsOfType(typeof(SceneObjectIdentifier));
            foreach (UnityEngine.Object element in enumerator) 
            {
                SceneObjectIdentifier identifier = (SceneObjectIdentifier)element;
                try {
                    ItemAsset item = PoolManager.Instance.GetAssetById(identifier.AssetId) as ItemAsset;
                    if (item == null)
                        sceneObjects.Add(_sceneObjects.Insert(identifier, targetSceneId));
                    else
                        sceneObjects.Add(_sceneObjects.Insert(item, identifier, targetSceneId));
                }catch(ArgumentException){
                    // An ArgumentException from Insert is logged as a duplicated asset id with the
                    // object's hierarchy path; that object is left out and the loop goes on.
                    UnityEngine.Debug.LogWarning(string.Format("The AssetIdentifier for '{0}' is duplicated. Unable to add '{1}'", identifier.AssetId, GameObjectUtil.GetGameObjectPath(identifier.gameObject))); 
                }
            }

            return sceneObjects;
        }

        /// <summary>
        /// Gives each object the target scene id and its asset's persistence state from the game
        /// state, so a context must be set.
        /// </summary>
        private void InitializeSceneObjects(List<SceneObjectBase> objects, string targetSceneId)
        {
            objects.ForEach((obj)=>{
                obj.InitState(targetSceneId, Context.GameState.GetPersistenceState(obj.Identifier.AssetId));
            });
        }

        /// <summary>
        /// Re-applies the current persistence state to every indexed asset.
        /// </summary>
        public void RefreshSceneObjects()
        {
            var assetIdKeys = _sceneObjects.Keys;
            foreach (string assetId in assetIdKeys)
            {
                RefreshSceneObject(assetId);
            }
        }
        /// <summary>
        /// Unknown asset ids are ignored; every location entry of a known asset gets the same
        /// current scene id and state.
        /// </summary>
        public void RefreshSceneObject(string assetId)
        {
            if (_sceneObjects.ContainsKey(assetId))
            {
                string currentSceneId = Context.GameState.GetCurrentSceneId();
                PersistenceState state = Context.GameState.GetPersistenceState(assetId);
                foreach (var keyValuePair in _sceneObjects[assetId])
                {
                    keyValuePair.Value.InitState(currentSceneId, state);
                }
            }
        }

        /// <summary>
        /// Returns the first object with the tag under the asset's scene object, or null; a warning
        /// names whichever lookup failed.
        /// </summary>
        private GameObject FindWithTag(string assetId, string tag)
        {
            GameObject go = null;
            SceneObjectBase scriptingHandler = GetObject(assetId);
            if (scriptingHandler != null)
            {
                go = scriptingHandler.GetFirstObjectWithTag(tag);
                if (go == null) UnityEngine.Debug.LogWarning("Couldn't resolve '" + tag + "' of asset '" + assetId + "'.");
            }else UnityEngine.Debug.LogWarning("Couldn't resolve asset '"+assetId+"'");
            return go;
        }

        /// <summary>
        /// true enables the asset and false disables it; an id that resolves to nothing only logs a
        /// warning.
        /// </summary>
        internal void SetObjectEnabled(string sceneObjectId, bool state)
        {
            SceneObjectBase obj = GetObject(sceneObjectId);
            if (obj != null)
            {
                if(state) obj.EnableAsset();
                else obj.DisableAsset();
            }
            else UnityEngine.Debug.LogWarning("SceneOject '" + sceneObjectId + "' was not found. Unable to enable/disable.");
        }

        /// <summary>
        /// Attachment is delegated to the scene object; an id that resolves to nothing only logs a
        /// warning.
        /// </summary>
        internal void AttachObjectTo(string sceneObjectId, string targetId) 
        {
            SceneObjectBase sceneObject = GetObject(sceneObjectId);
            if (sceneObject != null) sceneObject.AttachTo(targetId);
            else UnityEngine.Debug.LogWarning("[Attachment] SceneOject '" + sceneObjectId + "' was not found. Unable to attach to '" + targetId + "'");
        }

        #endregion

        #region navigation

        /// <summary>
        /// Both ends are snapped to the nearest NavMesh point within 100 units on the agent's
        /// layers for the current scene, and the path between those points is turned into a Path
        /// that also uses the scene portals.
        /// </summary>
        internal Path FindPath(SceneCharacter agent, Vector3 target, bool constrainToNavmesh)
        {
            Vector3 source = agent.Position;

            int navMask = agent.GetNavLayerMask(Context.GameState.GetCurrentSceneId());

            NavMeshHit targetSample, sourceSample;

            UnityEngine.NavMesh.SamplePosition(target, out targetSample, 100.0f, navMask);
            UnityEngine.NavMesh.SamplePosition(source, out sourceSample, 100.0f, navMask);
            NavMeshPath path = new NavMeshPath();

            UnityEngine.NavMesh.CalculatePath(sourceSample.position, targetSample.position, navMask, path);

            Path resultPath = Path.Create(path.corners, _portals, agent);

            // A partial path gets the snapped target appended so the agent still heads for it.
            if (path.status == NavMeshPathStatus.PathPartial)
            {
                UnityEngine.Debug.LogWarning("Partial Path - trying to complete on good faith");
                resultPath.JoinBack(targetSample.position);
            }

            // An empty path is returned as it is, without the source or target added.
            if (resultPath.Nodes.Count == 0) return resultPath;

            // add the current orientation of the avatar as the initial node of the path.
            resultPath.JoinFront(source);
            // if we are NOT constraining the target we just add it to the end of the path
            if (!constrainToNavmesh) resultPath.JoinBack(target);
            return resultPath;
        }

        /// <summary>
        /// Yields off positions meant for this character or for any character (empty Character)
        /// whose layer is 0, which counts as every layer, or whose layer bit is set in navFlag.
        /// </summary>
        internal IEnumerable<CharacterOffPosition> GetOffPositions(string sceneObjectId, int navFlag)
        {
            IEnumerable<CharacterOffPosition> returnPositions = FindBehaviours<CharacterOffPosition>(
                (sp) => {
                    return (sp.Character == sceneObjectId) || (sp.Character == "");                

                });

            foreach (CharacterOffPosition returnPosition in returnPositions)
            {
                // if the OffPosition is available in all layers
                if (returnPosition.navigationLayer == 0)
                {
                    yield return returnPosition;
                    continue;
                }
                // e.g. navigationLayer 3 gives flag 8; a navFlag of 10 (binary 1010) contains it,
                // while a navFlag of 5 (binary 0101) does not.
                int currentNavFlag = 1 << returnPosition.navigationLayer;
                bool isLayerMatching = (navFlag & currentNavFlag) == currentNavFlag;
                if(isLayerMatching )
                {
                    yield return returnPosition;
                }
            }
        }

        internal CharacterOffPosition GetOffPosition(SceneCharacter sceneCharacter, SceneCharacter newAvatar)
        {
             // Returns the matching off position with the lowest RateCollision score against the
             // new avatar, or null when none matches.
             return GetOffPositions(sceneCharacter.Character.Id,  sceneCharacter.GetNavLayerMask(Context.GameState.GetCurrentSceneId())).OrderBy(op => RateCollision(op, sceneCharacter, newAvatar)).FirstOrDefault();
        }

        internal CharacterOffPosition GetOffPosition(SceneCharacter sceneCharacter, float maxRange)
        {
            // Returns the nearest matching off position strictly closer than maxRange, or null.
            return GetOffPositions(sceneCharacter.Character.Id, sceneCharacter.GetNavLayerMask(Context.GameState.GetCurrentSceneId())).Where(op => RateCloseness(op, sceneCharacter) < maxRange).OrderBy(op => RateCloseness(op, sceneCharacter)).FirstOrDefault();
        }

        internal void EnableObstacle(CharacterOffPosition offPoint)
        {
            NavMeshObstacle obstacle = offPoint.gameObject.GetComponentInChildren<NavMeshObstacle>();
            if(obstacle != null)
            {
                obstacle.enabled = true;
            }
        }

        internal void DisableObstacle(CharacterOffPosition offPoint)
        {
            NavMeshObstacle obstacle = offPoint.gameObject.GetComponentInChildren<NavMeshObstacle>();
            if(obstacle != null)
            {
                obstacle.enabled = false;
            }
        }

        // lower is better
        private float RateCloseness(CharacterOffPosition op, SceneCharacter current)
        {
            // Null inputs score 0, which sorts first.
            if (op == null || current == null)
                return 0f;

            return Vector3.Distance(op.Position, current.Position);
        }
        private float RateCollision(CharacterOffPosition op, SceneCharacter old, SceneCharacter next)
        {
            // With no new avatar the score falls back to plain distance from the old character.
            if (op == null || old == null)
                return 0f;

            if (next == null)
                return RateCloseness(op, old);

            // offset from the current position to the off position
            Vector3 distanceToTarget = op.Position - old.Position;

            // direction old to new
            Vector3 changeInDirection = next.GameObject.transform.position - old.Position;
            float dot = Vector3.Dot(changeInDirection.normalized, distanceToTarget.normalized);
            // Distance scaled by the cosine between the way to the off position and the way to the
            // new avatar, with a floor of 0.1: a point 4 units away straight toward the new avatar
            // scores 4 × 1 = 4, the same distance straight away scores 4 × 0.1 = 0.4, so points
            // away from the new avatar sort first.
            return distanceToTarget.magnitude * System.Math.Max(0.1f, dot);
        }

        #endregion
	}
}
