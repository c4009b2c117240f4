using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems
{
	/// <summary>
	/// Defines an animation action that gets executed on a character.
	/// </summary>
	[Serializable]
	public class AutoAnimationItem 
	{
		private bool _isLoading = false;
		private bool _isPermanent = false;
		private bool _isStarted = false;
		private bool _isUpdated = false;

		public int db_id;

		public string name;
		public bool abortable = false;
		public bool randomPlay = false; // should this animation be picked randomly during idle phases?
		public bool preload = false;
		public bool isLocal = false; // Moves character only inside local coordinate space (No global space movement)

		private AnimationClip _clip = null; // related animation which will be played
		public AnimationReference reference = null; // optional reference to trigger snaps        
		public float playChance;
		public float waitTime;
		private float _currentWaitTime;
        public AutoAnimationResourceInfo resourceInfo;

        private ApplicationActionCompleteCallback _doneCallback;
        private Action<AutoAnimationItem> _loadCallback;
        private AbstractAutoAnimationController _owner;
        private IAnimationPlaybackProvider _player;
        private int _hash;

		/// <summary>
		/// Gets the name of this animation.
		/// </summary>
		public string Name { get { return name; } }

		/// <summary>
		/// Gets the animation which will be played.
		/// </summary>
        public AnimationClip Clip { get { return this._clip; } }

		/// <summary>
		/// Gets a value indicating whether this animation can be aborted.
		/// </summary>
		public virtual bool Abortable { get { return abortable; } }

		/// <summary>
		/// Gets a value indicating whether this animation is played in the random phase.
		/// </summary>
		public virtual bool RandomPlay { get { return this.randomPlay; } }

		/// <summary>
		/// Gets a value indicating whether this animation should be pre-loaded.
		/// </summary>
		public bool Preload { get { return this.preload; } }

		/// <summary>
		/// Gets the play chance of this item.
		/// </summary>
		public virtual float PlayChance { get { return playChance; } }
		/// <summary>
		/// Gets the time to wait before this item can be played again.
		/// </summary>
		public virtual float WaitTime { get { return waitTime; } }

		/// <summary>
		/// Gets a value indicating whether the animation is loaded.
		/// </summary>
        public bool IsLoaded { get { return this._clip != null; } }

		/// <summary>
		/// Gets a value indicating whether the animation is loaded asynchronously.
		/// </summary>
		public bool IsLoading { get { return this._isLoading; } }

		/// <summary>
		/// Gets a value indicating whether this animation is permanent.
		/// </summary>
		public bool IsPermanent { get { return preload || _isPermanent; } }

		/// <summary>
		/// Gets a value indicating whether this animation is started.
		/// </summary>
		public bool IsStarted { get { return _isStarted; } }

        /// <summary>
        /// Binds the item to its controller and playback provider. This must run before Load,
        /// LoadAsync, Start, Unload or any time query, since those use _owner or _player. It also
        /// clears the started and loading flags, so a reused item begins idle.
        /// </summary>
        public void Initialize(AbstractAutoAnimationController owner, IAnimationPlaybackProvider player)
        {
			this._owner = owner;
			this._player = player;
			this._isStarted = false;
            this._isLoading = false;

            // The hash is built once from the owner's string form plus the item name, so renaming
            // the item later does not change it. Before Initialize runs, GetHashCode returns 0.
            _hash = (owner + "#" + name).GetHashCode();
		}

        public void SetDoneCallback(ApplicationActionCompleteCallback doneCallback)
        {
            _doneCallback = doneCallback;
        }

        public void SetPermanent()
        {
            this._isPermanent = true;
        }

        /// <summary>
        /// Loads the related animation.
        /// </summary>
        public bool Load()
        {
            if (!IsLoaded || !IsLoading)
            {
                AnimationClip clip = _owner.ResourceManager.LoadAnimation(this.name, this.resourceInfo);

                if (clip != null)
                {
                    this.OnAnimationLoaded(clip);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the related animation asynchronously.
        /// </summary>
		public bool LoadAsync(Action<AutoAnimationItem> onLoadComplete = null)
        {
            // animation has been loaded already or is loading right now
            if (IsLoaded || IsLoading)
                return false;

            // start async loading
            _isLoading = true;

            // A null argument keeps any callback stored by an earlier call instead of clearing it.
            if (onLoadComplete != null)
                _loadCallback = onLoadComplete;

            // Only OnAnimationLoaded clears _isLoading. Until the resource manager calls it back,
            // further LoadAsync calls return false.
            return _owner.ResourceManager.LoadAnimationAsync(name, resourceInfo, OnAnimationLoaded);
        }

        public System.Collections.IEnumerator LoadBundleAsync()
        {
            yield return AbstractGameApplication.Instance.RunAsync(_owner.ResourceManager.LoadAnimationBundleAsync(resourceInfo));
        }

        /// <summary>
        /// Called when the related animation is loaded.
        /// </summary>
        private void OnAnimationLoaded(AnimationClip clip)
        {
            // The clip is stored before the callback runs, so the callback already sees IsLoaded
            // as true.
            this._clip = clip;
            this._isLoading = false;

            if (_loadCallback != null)
            {
                _loadCallback(this);
                // The callback is cleared after it runs, so each stored callback fires at most
                // once.
                _loadCallback = null;
            }
        }

        /// <summary>
        /// Unloads the related animation.
        /// </summary>
        public void Unload()
        {
            if (IsLoaded)
            {
                // Playback of the clip is completed before the clip resource is released.
                this._player.CompleteAnimation(this._clip);
                _owner.ResourceManager.UnloadResource(this._clip);

				if (this.reference != null)
					_owner.ResourceManager.UnloadResource(this.reference);

                this._clip = null;
				// The reference is released along with the clip. A later Start therefore passes no
				// reference until the field is assigned again.
				this.reference = null;
            }
        }

		/// <summary>
		/// Starts this animation.
		/// </summary>
		/// <param name="fadeTime">The fade time used to blend between animations.</param>
        public void Start(float fadeTime = 0f)
		{
			// Local items never hand their reference to the player, which keeps their movement
			// inside local space.
			AnimationReference reference = this.isLocal ? null : this.reference;

			// Any positive fade time crossfades. Zero or a negative value plays the clip at once.
			if (fadeTime > 0)
                this._player.CrossfadeAnimation(this._clip, fadeTime, reference);
			else
                this._player.PlayAnimation(this._clip, reference);

            _isStarted = true;
            // This makes the first Update after Start report "running" without asking the player.
            _isUpdated = false;
		}

		/// <summary>
		/// Updates the status of this animation.
		/// </summary>
        /// <returns>true while the animation is still running; otherwise false.</returns>
		public bool Update()
		{
            // first update does not count...
            if (!_isUpdated)
            {
                _isUpdated = true;
                return true;
            }

            // The animation counts as running until the normalized time reaches 1.0. For example,
            // 0.99 is still running.
            return this._player.GetNormalizedTime(this._clip) < 1.0f;
        }

		/// <summary>
		/// Gets a value indicating whether this animation is playing.
		/// </summary>
		public bool IsPlaying { get { return this._player.GetNormalizedTime(this._clip) > 0.0f; } }

		/// <summary>
		/// Updates all time relevant things.
		/// </summary>
		/// <param name="deltaTime">The time difference to the last clock cycle.</param>
		public void UpdateTime(float deltaTime)
		{
			// The countdown stops once it is no longer positive and may overshoot below zero. For
			// example, 0.3 minus 0.5 leaves -0.2. MayPlayRandomly treats any value at or below
			// zero as ready.
			if (this._currentWaitTime > 0.0f)
				this._currentWaitTime -= deltaTime;
		}

		/// <summary>
		/// Aborts the animation.
		/// </summary>
		public void Abort()
		{
            if (_doneCallback != null)
            {
                Debug.LogWarning("animation '" + Name + "' aborted!");
                // Canceled is reported only if a done callback was set. The callback stays set
                // afterwards, so a later Done on this item reports through it again.
                _doneCallback(ApplicationActionResult.Canceled);
            }

            // Aborting starts the same cooldown as finishing, so the item is not picked randomly
            // again until UpdateTime has counted it down.
            _currentWaitTime = this.waitTime;
            _isStarted = false;		
        }

		/// <summary>
		/// Finishes the animation.
		/// </summary>
        public void Done()
        {
            if (_doneCallback != null)
            {
                _doneCallback(ApplicationActionResult.Success);
            }

            _currentWaitTime = this.WaitTime;
            _isStarted = false;
        }

		/// <summary>
		/// Applies the settings from another animation item.
		/// </summary>
		/// <param name="autoAnimationItem">The animation item to take the settings from.</param>
		internal virtual void ApplySettings(AutoAnimationItem autoAnimationItem)
		{
			// Only playback tuning is copied. Name, preload, isLocal, reference and resourceInfo
			// keep their current values.
			this.abortable = autoAnimationItem.abortable;
			this.randomPlay = autoAnimationItem.randomPlay;
            this.playChance = autoAnimationItem.playChance;
			this.waitTime = autoAnimationItem.waitTime;
		}
        
		/// <summary>
		/// Gets a value indicating whether the animation is ready to be played randomly.
		/// </summary>
		internal bool MayPlayRandomly()
		{
			if (!RandomPlay)
				return false;
				
			// The item is still cooling down from its last Done or Abort.
			if (this._currentWaitTime > 0.0f)
				return false;
				
            return true;		
		}

		/// <summary>
		/// Equals is not overridden, so equality stays reference equality. This hash only decides
		/// bucket placement.
		/// </summary>
		public override int GetHashCode()
		{
			return _hash;
		}

        internal float GetNormalizedTime()
        {
            return _player.GetNormalizedTime(Clip);
        }

        internal float GetTime()
        {
            return _player.GetTime(Clip);
        }
	}
}
