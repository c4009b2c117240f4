/*
 * Runs a state machine of named visual states and their animation items for one game object. Awake
 * merges the assigned configs into a private copy and binds every item to the playback provider
 * from the subclass. PreloadComplete then enables the component and enters "default".
 * PlayAnimation and SetVisualState fill a queue, with transition chains placed ahead of the target
 * animation, and Update starts, advances and completes the items frame by frame, choosing random
 * items of the current state when random play is on. Preloading records which items each action
 * sequence loaded, so ReleaseSequence can unload those nothing else uses.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    public abstract class AbstractAutoAnimationController : AbstractAnimationProvider, IApplicationComponentBehaviour<ResourceManager>, ISetStatusBySceneObject
    {
        /// <summary>
        /// Assigned config that MergeConfig copies into _config and then sets to null, so after
        /// Awake only the merged copy is read.
        /// </summary>
        public AutoAnimationConfig config;
        /// <summary>
        /// Extra configs merged into _config during Awake; the list is emptied afterwards.
        /// </summary>
        public List<AutoAnimationConfig> additionalConfigs;
        private AutoAnimationConfig _config;

        /// <summary>
        /// The merged copy built in Awake; null when neither config nor any additional config was
        /// set.
        /// </summary>
        public AutoAnimationConfig Config 
        {
            get { return _config; }
        }

        public AutoAnimationConfig MergedConfig
        {
            get
            {
                if (_config != null)
                    return _config;

                return null;
            }
        }

        private AutoAnimationState _currentState = null;
        /// <summary>
        /// The setter raises VisualStateChanged with the new state's name, but only when the
        /// reference actually changes.
        /// </summary>
        public AutoAnimationState CurrentState {
            get { return _currentState; }
            private set {
                if (_currentState != value) {
                    _currentState = value;
                    RaiseVisualStateChanged(_currentState.name);
                }
            }
        }

        /// <summary>
        /// Items waiting to play, in order. SetCurrentAnimation takes from the front and
        /// ClearPendingAnimations aborts and empties it.
        /// </summary>
        private Queue<AutoAnimationItem> _animationQueue;
        protected AutoAnimationItem _currentAnimation;
        public AutoAnimationItem CurrentAnimation 
        {
            get { return _currentAnimation; }
        }

        private ResourceManager _resourceManager;
        public ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        public void SetComponent(ResourceManager component)
        {
            _resourceManager = component;
        }

        /// <summary>
        /// Maps an action sequence id to the items preloaded for it. ReleaseSequence and
        /// IsAnimationUsed read it to decide what may be unloaded.
        /// </summary>
        private Dictionary<string, HashSet<AutoAnimationItem>> loadedAnimations = new Dictionary<string, HashSet<AutoAnimationItem>>();

        public string fallbackState = "default";

        /// <summary>
        /// Fade passed to the next Start. A non-forced abort sets it to 0.25 and every start resets
        /// it to 0.
        /// </summary>
        private float _currentFadeTime;
        /// <summary>
        /// Set through SetStatus. While false, Update never picks an animation on its own and
        /// SetVisualState does not start queued transition items.
        /// </summary>
        private bool _randomPlayEnabled = false;
        /// <summary>
        /// Tracks whether AnimationStarted was raised for the current item, so Update can raise it
        /// once if Start did not begin playback at once.
        /// </summary>
        private bool _startedRaised;

        /// <summary>
        /// Set when Update finds nothing to play; Update then does no work beyond advancing config
        /// time until PlayAnimation or SetVisualState clears it.
        /// </summary>
        private bool _noActiveAnimation = false;

        public void SetStatus(bool status)
        {
            _randomPlayEnabled = status;
        }

        /// <summary>
        /// Set by PrepareAnimation and cleared by PlayAnimation; passed to the state's random
        /// selection while a requested animation is about to be played.
        /// </summary>
        private bool isAnimationPending = false;

        public EventUtil<VisualStateChangedEventHandler> VisualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

        public AbstractAutoAnimationController()
        {
            _animationQueue = new Queue<AutoAnimationItem>();
        }

        /// <summary>
        /// The component stays disabled, so Update does not run, until PreloadComplete. Every item
        /// of every merged state is bound to this controller and to the subclass's player, so that
        /// player must already exist when this runs.
        /// </summary>
        public virtual void Awake()
        {
            enabled = false;
            MergeConfig();

            if (_config == null)
                return;

            // Set Animation Sampler for all animations
            foreach (var state in _config.States)
                foreach (var va in state.Animations)
                    va.Initialize(this, GetAnimationPlayer());

            // Set Default VisualState
            if (String.IsNullOrEmpty(fallbackState))
                fallbackState = "default";
        }

        /// <summary>
        /// The merged config was created here by Copy, so it is destroyed here; event handlers are
        /// removed so nothing is called after destruction.
        /// </summary>
        public void OnDestroy()
        {
            Debug.Log("[AAC] Destroy: " + name);

            if (_config != null)
            {
                //Destroy Configs
                Destroy(_config);
                _config = null;
            }

            config = null;
            additionalConfigs.Clear();
            AnimationStarted.Clear();
            VisualStateChanged.Clear();
        }

        /// <summary>
        /// Called once preloading finishes. It enables Update and enters "default" directly through
        /// the property, with no transition, if the config defines it.
        /// </summary>
        public void PreloadComplete()
        {
            if (Config != null)
            {
                enabled = true;

                if (Config.HasState("default"))
                    CurrentState = Config.GetState("default");
            }
        }

        /// <summary>
        /// If config is null, the first non-null additional config is copied instead. For example,
        /// with config null and additional configs A and B, _config becomes a copy of A with B
        /// merged in. Entries equal to config are skipped so the main config is not merged twice.
        /// </summary>
        private void MergeConfig() 
        {
            if (config != null)
                _config = config.Copy();

            //copy all childstates into config
            foreach (AutoAnimationConfig subconfig in additionalConfigs)
            {
                if (subconfig == null)
                    continue;

                if (subconfig == config)
                    continue;

                if (_config == null)
                    _config = subconfig.Copy();
                else
                    _config.Merge(subconfig);
            }

            additionalConfigs.Clear();
            config = null;
        }

        #region Animation Provider
        /// <summary>
        /// Only non-local items with a reference report an origin, taken from the reference at time
        /// 0; all other cases return false with zero position and identity rotation.
        /// </summary>
        public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
        {
            if (_config.HasAnimation(animationName))
            {
                AutoAnimationItem animation = _config.GetAnimation(animationName);

                if (!animation.isLocal && animation.reference != null)
                {
                    pos = animation.reference.GetReferencePosition(0f);
                    rot = animation.reference.GetReferenceRotation(0f);
                    return true;
                }
            }

            pos = Vector3.zero;
            rot = Quaternion.identity;

            return false;
        }

        public AnimationClip GetAnimationClip(string name)
        {
            if (_config.HasAnimation(name))
                return _config.GetAnimation(name).Clip;

            return null;
        }

        /// <summary>
        /// Names unknown to the merged config are passed to the base provider.
        /// </summary>
        public override bool GetAnimation(string name, out AnimationClip clip, out AnimationReference refenrece)
        {
            if (_config.HasAnimation(name))
            {
                AutoAnimationItem item = _config.GetAnimation(name);
                clip = item.Clip;
                refenrece = item.reference;
                return true;
            }

            return base.GetAnimation(name, out clip, out refenrece);
        }

        /// <summary>
        /// Names the config does not know are not blocked here. A known item is refused when it
        /// belongs to another state, when the running item cannot be aborted, or when it is not
        /// loaded yet; in the last case an async load is started so a later check can succeed.
        /// </summary>
        public override bool CanPlayAnimation(string name)
        {
            AutoAnimationItem item = _config.GetAnimation(name);

            if (item == null)
                return true;

            if (CurrentState != null && !CurrentState.HasAnimation(name))
                return false;

            if (_currentAnimation != null && !_currentAnimation.Abortable)
                return false;

            if (!item.IsLoaded) {
                if (!item.IsLoading)
                    item.LoadAsync();

                if (LazyAnimationMode.Instance != null)
                    LazyAnimationMode.Instance.LogAnimation(item.name, false);

                return false;
            }

            return true;
        }

        /// <summary>
        /// When the animation lives in another state, the transition toward that state is queued
        /// now. The pending flag then lets random selection account for the coming request until
        /// PlayAnimation clears it.
        /// </summary>
        public override void PrepareAnimation(string name, bool playTransitionAnimations = true)
        {
            if (playTransitionAnimations) 
                if (CurrentState != null && !CurrentState.HasAnimation(name))
                    SetVisualState(_config.GetStateNameContainingAnimation(name), false, null);

            isAnimationPending = true;
        }

        public override bool HasAnimation(string name)
        {
            return _config.HasAnimation(name);
        }

        public override bool IsPlaying(string name)
        {
            if (_currentAnimation == null)
                return false;

            return _currentAnimation.name == name;
        }

        public override float GetTime(string name)
        {
            if (_currentAnimation == null || _currentAnimation.name != name)
                return 0f;

            return _currentAnimation.GetTime();
        }

        public override void ForceTime(string name, float t)
        {
            // Not possible with Mecanim Animations!
            throw new NotSupportedException();
        }

        public override bool IsLocalAnimation(string name)
        {
            if (_config.HasAnimation(name))
                return _config.GetAnimation(name).isLocal;

            return base.IsLocalAnimation(name);
        }

        internal override bool IsPlayingLocalAnimation()
        {
            if (_currentAnimation != null)
                return _currentAnimation.isLocal;

            return base.IsPlayingLocalAnimation();
        }

        /// <summary>
        /// Three cases follow once the queue is cleared. With no state or with force, the object
        /// switches or transitions into the state holding the animation, the animation is queued,
        /// and the running item is aborted (forced aborts ignore Abortable). If the current state
        /// lacks the animation, it is queued behind the transition items and the running item is
        /// left alone. If the state has it, the animation is queued and the running item is aborted
        /// when abortable. onComplete is attached to the animation item itself.
        /// </summary>
        public override void PlayAnimation(string animationName, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            _noActiveAnimation = false;

            if (_config == null)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
            else if (!_config.HasAnimation(animationName))
            {
                Debug.LogWarning(string.Format("Animation '{0}' is unknown at '{1}'", animationName, name));
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
            else
            {
                // Any earlier queued request is aborted, so the new one replaces it rather than
                // waiting behind it.
                ClearPendingAnimations();

                if (CurrentState == null || force) // Force: Animation must be played immediately! Cancel current animation and play at once
                {
                    // SetVisualState queues its transition items first, so the animation enqueued
                    // next plays after them. For example, a two-item chain produces the queue
                    // transition1, transition2, animation.
                    SetVisualState(_config.GetStateNameContainingAnimation(animationName), force, null);
                    var animation = _config.GetAnimation(animationName);
                    animation.SetDoneCallback(onComplete);
                    _animationQueue.Enqueue(animation);
                    AbortCurrentAnimation(force);
                }
                else if (!CurrentState.HasAnimation(animationName))
                {
                    SetVisualState(_config.GetStateNameContainingAnimation(animationName), false, null);
                    var animation = _config.GetAnimation(animationName);
                    animation.SetDoneCallback(onComplete);
                    _animationQueue.Enqueue(animation);
                }
                else
                {
                    var animation = CurrentState.GetAnimation(animationName);
                    animation.SetDoneCallback(onComplete);
                    _animationQueue.Enqueue(animation);

                    AbortCurrentAnimation(force);
                }

                isAnimationPending = false;
                // Starts the next queued item at once when nothing is running, without waiting for
                // Update.
                if (_currentAnimation == null)
                    SetCurrentAnimation();
            }
        }

        /// <summary>
        /// Only the running item is affected; playback moves straight on to the next queued item,
        /// or to a random one of the current state.
        /// </summary>
        public override void CancelAnimation(string name)
        {
            if (_currentAnimation != null && _currentAnimation.Name == name)
            {
                _currentAnimation.Abort();
                _currentAnimation = null;
                SetCurrentAnimation();
            }
        }

        #endregion

        #region VisualState
        public override string[] GetVisualStatesInfo()
        {
            List<string> results = new List<string>();

            foreach (var state in _config.states) {
                results.Add(state.name);
            }

            return results.ToArray();
        }

        /// <summary>
        /// Checks run in this order: if already in the target, report Success; if the target is
        /// unknown, use fallbackState; if it is still unknown, report Failed. After the queue is
        /// cleared, no current state or force switches immediately. Otherwise the transition chain
        /// is queued and CurrentState changes only when its last transition item completes. A
        /// missing chain switches immediately with a warning.
        /// </summary>
        public override void SetVisualState(string targetState, bool force, ApplicationActionCompleteCallback onComplete)
        {
            _noActiveAnimation = false;

            if (_config == null)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }

            if (CurrentState != null && CurrentState.name == targetState)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);

                return;
            }

            if (!_config.HasState(targetState) && !String.IsNullOrEmpty(fallbackState))
            {
                Debug.Log(string.Format("VisualState '{0}' is unknown at '{1}'. Using Fallback State: '{2}'.", targetState, name, fallbackState));
                targetState = fallbackState;
            }
            
            if (!_config.HasState(targetState))
            {
                if (targetState != "default")
                    Debug.Log(string.Format("VisualState '{0}' is unknown at '{1}'.", targetState, name));

                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }

            ClearPendingAnimations();

            if (CurrentState == null || force)
            {
                CurrentState = _config.GetState(targetState);

                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);
            }
            else 
            {
                AutoAnimationItem[] transition = _config.FindTransition(CurrentState.name, targetState);

                if (transition == null)
                {
                    Debug.LogWarning(string.Format("No Transition '{0}' -> '{1}'", CurrentState.name, targetState));
                    CurrentState = _config.GetState(targetState);

                    if (onComplete != null)
                        onComplete(ApplicationActionResult.Success);
                }
                else 
                {
                    for (int i = 0; i < transition.Length; i++)
                    {
                        // onComplete goes on the last item only, so it fires once the whole chain
                        // has played. For example, a chain of two items gets it on the second
                        // item.
                        if (i == transition.Length - 1 && onComplete != null)
                            transition[i].SetDoneCallback(onComplete);

                        _animationQueue.Enqueue(transition[i]);
                    }
                }
            }

            // With random play off, queued transition items wait until a later PlayAnimation or
            // CancelAnimation calls SetCurrentAnimation, because Update also starts items only
            // when random play is on.
            AbortCurrentAnimation(force);
            if (_currentAnimation == null && _randomPlayEnabled)
                SetCurrentAnimation();
        }

        /// <summary>
        /// Only a non-forced interruption sets the 0.25 s fade for the next start; a forced abort
        /// leaves the fade as it is.
        /// </summary>
        public void AbortCurrentAnimation(bool force)
        {
            if (_currentAnimation != null && (_currentAnimation.Abortable || force))
            {
                _currentAnimation.Abort();
                _currentAnimation = null;

                if (!force)
                    _currentFadeTime = 0.25f;
            }
        }
        #endregion


        #region Update Logic
        /// <summary>
        /// Each frame advances config time, then returns early while flagged idle. With random play
        /// on and nothing running, it takes the next queued or random item, or flags idle and
        /// informs the player. A running item is started once its async load finishes, then updated
        /// until its Update returns false, at which point it is completed.
        /// </summary>
        public void Update()
        {
            _config.UpdateTime(Time.deltaTime);

            if (_noActiveAnimation)
                return;

            // Idle -> Do nothing until new animation is started
            if (_currentAnimation == null && _randomPlayEnabled)
            {
                SetCurrentAnimation();

                if (_currentAnimation == null)
                {
                    SetNoActiveAnimation();
                    return;
                }
            }

            if (_currentAnimation != null)
            {
                // Playing Started...
                if (!_startedRaised && _currentAnimation.IsPlaying)
                {
                    RaiseAnimationStarted(_currentAnimation.name);
                    _startedRaised = true;
                }

                // Start Current Animation if it is loaded 
                if (_currentAnimation.IsLoaded && !_currentAnimation.IsStarted)
                {
                    StartCurrentAnimation();
                }
                else if (_currentAnimation.IsLoaded && !_currentAnimation.Update())
                {
                    // Complete Current Animation...
                    CompleteCurrentAnimation();
                }
            }
        }

        /// <summary>
        /// The flag stops Update from repeating the search and this player call every frame until a
        /// new request arrives.
        /// </summary>
        private void SetNoActiveAnimation()
        {
            // Set NoActive Animation 
            _noActiveAnimation = true;
            GetAnimationPlayer().SetNoActiveAnimation();
            return;
        }

        /// <summary>
        /// Supplied by the subclass and used by Awake and SetNoActiveAnimation.
        /// </summary>
        public abstract IAnimationPlaybackProvider GetAnimationPlayer();

        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
        {
            VisualStateChanged += handler;
        }

        protected void RaiseVisualStateChanged(string newState)
        {
            VisualStateChanged.Invoke(this, newState);
        }

        #endregion


        #region Animation Loop Logic
        /// <summary>
        /// The queue takes priority over random picks. Loaded items start at once; unloaded ones
        /// begin loading and Update starts them after loading. Lazy-mode logging passes false for
        /// queued items and true for random ones.
        /// </summary>
        private void SetCurrentAnimation()
        {
            if (_animationQueue.Count > 0)
            {
                _currentAnimation = _animationQueue.Dequeue();

                if (_currentAnimation.IsLoaded)
                {
                    StartCurrentAnimation();
                }
                else
                {
                    // Start Request Animation (Async Load)
                    _currentAnimation.LoadAsync();

                    if (LazyAnimationMode.Instance != null)
                        LazyAnimationMode.Instance.LogAnimation(_currentAnimation.name, false);
                }
            }
            else if (CurrentState != null && CurrentState.HasRandomAnimation(isAnimationPending))
            {
                _currentAnimation = CurrentState.GetRandomAnimation(isAnimationPending);

                if (_currentAnimation.IsLoaded)
                {
                    StartCurrentAnimation();
                }
                else
                {
                    // Start Request Animation (Async Load)
                    _currentAnimation.LoadAsync();

                    if (LazyAnimationMode.Instance != null)
                        LazyAnimationMode.Instance.LogAnimation(_currentAnimation.name, true);
                }
            }
        }

        /// <summary>
        /// Each item starts only once. If Start does not begin playback immediately, _startedRaised
        /// stays false so Update raises AnimationStarted once IsPlaying turns true. The fade is
        /// used up by this start.
        /// </summary>
        private void StartCurrentAnimation()
        {
            if (_currentAnimation != null && _currentAnimation.IsLoaded && !_currentAnimation.IsStarted)
            {
                _currentAnimation.Start(_currentFadeTime);

                if (_currentAnimation.IsPlaying)
                {
                    RaiseAnimationStarted(_currentAnimation.name);
                    _startedRaised = true;
                }
                else
                    _startedRaised = false;

                _currentFadeTime = 0f;
            }
        }

        /// <summary>
        /// Within tolerance means at most 0.1 units from the object's position and at most 5
        /// degrees from its rotation. For example, 0.05 units and 3 degrees gives true, while 0.2
        /// units gives false.
        /// </summary>
        private bool IsWithinTolerance(Vector3 pos, Quaternion rot) {
            if (Vector3.Distance(pos, gameObject.transform.position) > 0.1f)
                return false;

            if (Quaternion.Angle(rot, gameObject.transform.rotation) > 5f)
                return false;

            return true;
        }


        /// <summary>
        /// A finished transition item moves CurrentState to its target state, or to fallbackState
        /// when the target is unknown. Done then runs the item's completion, and the object's
        /// colliders are updated. The next item is picked on a later Update, and only when random
        /// play is on.
        /// </summary>
        private void CompleteCurrentAnimation()
        {
            if (_currentAnimation is AutoAnimationTransitionItem) {
                var transition = (_currentAnimation as AutoAnimationTransitionItem);

                if (_config.HasState(transition.targetState))
                {
                    CurrentState = _config.GetState(transition.targetState);
                }
                else
                {
                    Debug.LogWarning("The transition animation '" + transition.Name + "' has an invalid target state '" + transition.targetState + "'");
                    if (_config.HasState(fallbackState))
                        if (_config.HasState(fallbackState))
                            CurrentState = _config.GetState(fallbackState);
                }
            }

            _currentAnimation.Done();
            _currentAnimation = null;
            GameObjectUtil.UpdateColliders(gameObject);
        }

        /// <summary>
        /// Each pending item is aborted, not just dropped from the queue.
        /// </summary>
        private void ClearPendingAnimations()
        {
            while (_animationQueue.Count > 0)
            {
                AutoAnimationItem todo = _animationQueue.Dequeue();
                todo.Abort();
            }
        }

        /// <summary>
        /// Names the merged config does not know are ignored.
        /// </summary>
        public void PreloadAnimation(ActionSequence sequence, string animationName, bool force = false)
        {
            if (Config != null && Config.HasAnimation(animationName))
            {
                AutoAnimationItem item = Config.GetAnimation(animationName);

                if (item != null)
                    PreloadAnimation(sequence, item, force);
            }
        }

        /// <summary>
        /// Only the state's random-play items are preloaded, since other items are loaded when they
        /// are requested.
        /// </summary>
        public void PreloadVisualState(ActionSequence sequence, string visualStateName, bool force = false)
        {
            if (Config != null && Config.HasState(visualStateName))
            {
                AutoAnimationState state = Config.GetState(visualStateName);

                foreach (AutoAnimationItem item in state.Animations)
                {
                    if (item.RandomPlay)
                        PreloadAnimation(sequence, item, force);
                }
            }
        }

        /// <summary>
        /// Loads synchronously when forced and asynchronously otherwise, then preloads the random
        /// items of the state that holds the item. The load branch runs only for items neither
        /// loaded nor loading, and a transition's target state is followed only when the item is
        /// newly recorded for this sequence. Together these stop states that refer to each other
        /// from recursing forever.
        /// </summary>
        private void PreloadAnimation(ActionSequence sequence, AutoAnimationItem item, bool force = false)
        {
            if (!item.IsLoaded && !item.IsLoading)
            {
                if (force)
                    item.Load();
                else
                    item.LoadAsync();

                string visualState = Config.GetStateNameContainingAnimation(item.Name);

                PreloadVisualState(sequence, visualState, force);
            }

            if (AddAnimationToSequence(sequence.Id, item)) // preload transition state...
                if (item is AutoAnimationTransitionItem)
                    PreloadVisualState(sequence, (item as AutoAnimationTransitionItem).targetState, force);
        }

        /// <summary>
        /// The sequence is removed before the check so its own list does not count as a use. Items
        /// still used elsewhere, and permanent items, stay loaded. The method returns false for an
        /// unknown sequence or when nothing was unloaded.
        /// </summary>
        public bool ReleaseSequence(ActionSequence sequence)
        {
            bool anyReleased = false;

            if (loadedAnimations.ContainsKey(sequence.Id))
            {
                HashSet<AutoAnimationItem> items = loadedAnimations[sequence.Id];

                // first remove from dictionary, then ask if 'anim' is used... 
                loadedAnimations.Remove(sequence.Id);

                foreach (AutoAnimationItem anim in items)
                    if (!IsAnimationUsed(anim))
                        if (!anim.IsPermanent) 
                    {
                        anim.Unload();
                        anyReleased = true;
                    }
            }

            return anyReleased;
        }

        /// <summary>
        /// Returns true only when the item was newly added for this sequence id.
        /// </summary>
        private bool AddAnimationToSequence(string sequenceId, AutoAnimationItem item)
        {
            if (!loadedAnimations.ContainsKey(sequenceId))
                loadedAnimations.Add(sequenceId, new HashSet<AutoAnimationItem>());

            if (!loadedAnimations[sequenceId].Contains(item))
            {
                loadedAnimations[sequenceId].Add(item);
                return true;
            }

            return false;
        }

        // item -> is still used by a sequence?
        private bool IsAnimationUsed(AutoAnimationItem item)
        {
            // With no current state, nothing counts as in use, so ReleaseSequence unloads every
            // non-permanent item of that sequence even if another sequence still lists it.
            if (CurrentState == null)
                return false;

            // The Animation is playing currently... don't delete it!
            if (_currentAnimation == item)
                return true;

            // Animation is in Visual State. The VisualState should not be unloaded immediately if animation is 'lazy' loaded... (random)
            if (item.RandomPlay && CurrentState.HasAnimation(item.name))
                return true;

            // cool, we can move on with iterating all Sequences...
            foreach(var stack in loadedAnimations.Values) {
                // Any remaining sequence that still lists the item keeps it loaded.
                if (stack.Contains(item))
                    return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns null for names the merged config does not know.
        /// </summary>
        public AutoAnimationItem GetAnimationItem(string name)
        {
            if (HasAnimation(name))
                return _config.GetAnimation(name);

            return null;
        }

        /// <summary>
        /// Returns the names of all animations of all states.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetAnimations()
        {
            // Yields nothing without a config, and skips null states and null items.
            if (_config == null)
                yield break;

            foreach (var state in _config.States) {
                if (state == null)
                    continue;

                foreach (var item in state.Animations) {
                    if (item == null)
                        continue;

                    yield return item.name;
                }
            }
        }
    }
}
