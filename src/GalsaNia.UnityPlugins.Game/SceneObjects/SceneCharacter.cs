/*
 * Drives one character asset's GameObject in the scene: movement, placement, focus, speech audio
 * and persisted posture, emotion and placement, on top of LogicSceneObjectBase. The constructor
 * caches the avatar and focus controller components and hands itself to each CharacterBehaviour.
 * Most methods then fall back to a Failed callback or a default value when a controller is
 * missing. Movement requests build a path through the scene manager and pass it to the avatar
 * controller, which reports completion through the callback. Stored values are written to
 * _persistence and read back by InitState and RestorePlacement. Destroy drops cached components
 * and buffers before the base teardown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using Path = GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.Path;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class SceneCharacter : LogicSceneObjectBase, ISpeachProvider
    {
        /// <summary>
        /// Search range for the off position used by Activate; SpawnRetired searches with
        /// float.MaxValue instead.
        /// </summary>
        private const float ACTIVATE_MAX_OP_RANGE = 1.0f;
        
        IAvatarController _avatarCtrl;
		FocusController _focusController;
		/// <summary>
		/// Set by RetireFor and SpawnRetired, cleared by Activate, and read through IsRetired.
		/// </summary>
		bool _retired = false;
        
        #region Constructors

        public SceneCharacter(SceneManager manager, Character asset, 
			SceneObjectIdentifier identifier)
            : base(manager, asset, identifier)
        {
            // Looked up by interface type, so any component implementing IAvatarController serves;
            // it may be null, and the members below check for that.
            _avatarCtrl = GameObject.GetComponent(typeof(IAvatarController)) as IAvatarController;
            _focusController = GameObject.GetComponent<FocusController>();
            
            // Let the custom script components know who they belongs to
            foreach (CharacterBehaviour behaviour in GameObject.GetComponents<CharacterBehaviour>())
            {
                behaviour.Owner = this;
            }
		}

		#endregion

		
		#region Restore State

		/// <summary>
		/// Replays stored posture and emotion after the base has restored its state; each setter
		/// writes the value back into persistence as well.
		/// </summary>
		internal override void InitState(string currentSceneId, PersistenceState persistence)
		{
			base.InitState(currentSceneId, persistence);

			if (persistence.HasData("posture"))
				SetPosture(persistence.GetData("posture", "value", null));

			if (persistence.HasData("emotion"))
				SetEmotion(persistence.GetData("emotion", "value", null));
		}

		#endregion


        #region Debug info

		/// <summary>
		/// Casts the base asset, giving null when it is not a Character.
		/// </summary>
		public Character Character
		{
			get { return _asset as Character; }
		}
		
		/// <summary>
		/// A character can be moved only in the "default" visual state and with an avatar
		/// controller; MovePreciseTo and both MoveCloseTo overloads report Failed when this is
		/// false.
		/// </summary>
		public bool IsMobile
		{ 
            get
            {
				if (Character.GetVisualState() != "default")
					return false;

                if (_avatarCtrl == null)
                    return false;
                return _avatarCtrl.IsMobile;
            }
        }

		/// <summary>
		/// Position is worth saving in the default visual state, or in any other state while the
		/// animation provider plays a local animation.
		/// </summary>
		public bool SerializePosition
		{
			get 
            {
                string visualState = Character.GetVisualState();

                if (visualState == "default")
                    return true;
                
                if (_animationProvider != null && _animationProvider.IsPlayingLocalAnimation())
                    return true;
                
                return false;
            }
        }

        public bool IsMoving
        {
            get
            {
                if (_avatarCtrl == null)
                    return false;
                return _avatarCtrl.IsWalking;
            }
        }

        public bool IsIdle
        {
            get
            {
                if (_avatarCtrl == null)
                    return false;
                return _avatarCtrl.IsIdle;
            }
        }

        /// <summary>
        /// Without an avatar controller this reports true, the opposite default from IsMoving and
        /// IsIdle.
        /// </summary>
        public bool IsPlayingSpecialAnimation
        {
            get
            {
                if (_avatarCtrl == null)
                    return true;
                return _avatarCtrl.GetMotionState() == MotionState.PlayAnimation;
            }
        }

		protected AudioSource _speechSource = null;
		/// <summary>
		/// Goes through GetSpeechSource, so reading this property can create the speech source.
		/// </summary>
		public bool IsTalking
		{
			get
			{
				AudioSource source = GetSpeechSource();
				return source != null && source.clip != null;
			}
		}

	    public bool IsRetired
	    {
	        get { return _retired; }
	    }

	    /// <summary>
	    /// Creates the speech AudioSource lazily by instantiating a prefab under the first object
	    /// tagged FocusTarget, and caches it. Without such a target, the instance is destroyed, a
	    /// warning is logged and null is returned. Creation is then attempted again on the next
	    /// call.
	    /// </summary>
	    public AudioSource GetSpeechSource()
		{
			if (GameObject == null)
				return null;

			if (_speechSource == null)
			{
				GameObject speechObject = GameObject.Instantiate(Resources.Load("prefabs/audio/DefaultAudioSource")) as GameObject;
				GameObject target = GetFirstObjectWithTag("FocusTarget");
				if (target != null)
				{
					speechObject.transform.parent = target.transform;
					speechObject.transform.localPosition = Vector3.zero;
					speechObject.transform.localRotation = Quaternion.identity;
					_speechSource = speechObject.GetComponent<AudioSource>();

					// make speech sources a bit important to not fall into the 'Apple iPhone 4' speaker trap: ...
					// https://developer.apple.com/library/ios/documentation/AudioVideo/Conceptual/MultimediaPG/UsingAudio/UsingAudio.html
					// ... Physical Device Considerations    ***   Speakers
					_speechSource.priority = 10;

					// Every component implementing ISpeachBehaviour is given this character as its
					// speech provider, once, when the source is first created.
					if (GameObject != null)
					{
						using (IEnumerator<ISpeachBehaviour> it = GameObject.GetComponents<MonoBehaviour>()
							.OfType<ISpeachBehaviour>()
							.GetEnumerator())
						{
							while (it.MoveNext())
								it.Current.SetSpeechProvider(this);
						}
					}
				}
				else
				{
					UnityEngine.Object.Destroy(speechObject);
					Debug.LogWarning("unable create speech source for character '" + Identifier.AssetId + "'. Is the 'FocusTarget' missing?");
				}
			}

			return _speechSource;
		}

		float[] _sampleBuffer = null;
		/// <summary>
		/// Returns the RMS of the speech output over frequency / 10 samples, clamped to 1. For a
		/// 44100 Hz clip that is 4410 samples; if every sample is 0.5, the sum is 4410 * 0.25 and
		/// the level is 0.5. Returns 0 when there is no GameObject, source or clip.
		/// </summary>
		public float GetCurrentAudioLevel()
		{
			if (GameObject == null)
				return 0f;

			AudioSource speech = GetSpeechSource();
			if (speech != null && speech.clip != null)
			{
				int samples = speech.audio.clip.frequency / 10; // = last 100ms
				// The buffer is reused between calls and reallocated only when the clip frequency
				// changes the window size.
				if (_sampleBuffer == null || _sampleBuffer.Length != samples)
					_sampleBuffer = new float[samples];
				speech.GetOutputData(_sampleBuffer, 0);
				double sum = 0;
				foreach (float sample in _sampleBuffer)
				{
					sum += sample * sample;
				}
				float rms = (float)Math.Sqrt(sum / samples);
				return Math.Min(rms, 1);
			}
			else
				return 0f;
		}

		#endregion


        #region Animation

	    public bool GetAnimation(string name, out AnimationClip clip, out AnimationReference refenrece)
	    {
            if (_animationProvider == null)
            {
                clip = null;
                refenrece = null;
                return false;
            }

	        return _animationProvider.GetAnimation(name, out clip, out refenrece);
	    }

        /// <summary>
        /// On top of the base check, a character with an avatar controller may start an animation
        /// only while idle or already playing one, never in another motion state.
        /// </summary>
        public override bool CanPlayAnimation(string animationName)
        {
            if (base.CanPlayAnimation(animationName) == true)
            {
                if (_avatarCtrl != null)
                    return _avatarCtrl.GetMotionState() == MotionState.Idle || _avatarCtrl.GetMotionState() == MotionState.PlayAnimation;
                else
                    return true;
            }

            return false;
        }

        public override void PlayAnimation(string animationName, bool force, ApplicationActionCompleteCallback onComplete)
        {
            if (_avatarCtrl != null)
                _avatarCtrl.Reset();

            base.PlayAnimation(animationName, force, onComplete);
        }

        /// <summary>
        /// True when the character stands within 0.1 units and 5 degrees of the named animation's
        /// origin, and also when no origin is known; only a known origin that is too far or turned
        /// away gives false.
        /// </summary>
        bool IsWithinAnimationTolerance(string animationName)
        {
            Vector3 position;
            Quaternion rotation;

            if (_animationProvider != null && _animationProvider.GetAnimationOrigin(animationName, out position, out rotation))
            {
                if (Vector3.Distance(position, GameObject.transform.position) > 0.1f)
                    return false;

                if (Quaternion.Angle(rotation, GameObject.transform.rotation) > 5.0f)
                    return false;

                return true;
            }
            
            return true;
        }

		public override void SetVisualState(string state, bool force = false, 
			ApplicationActionCompleteCallback onComplete = null)
		{
			base.SetVisualState(state, force, onComplete);
		}

        #endregion


        #region Movement & Focus

        /// <summary>
        /// Turning uses the controller's own turn threshold; pass turn as false to update only the
        /// focus controller.
        /// </summary>
        public void Focus(SceneObjectBase pos, bool turn = true)
        {
            if (_focusController != null)
                _focusController.Focus(pos);

            if (turn && _avatarCtrl != null)
                _avatarCtrl.SetTargetOrientation(pos.GetFocusPosition(), _avatarCtrl.GetTurnThreshold());
        }

        public void Unfocus()
        {
            if (_focusController != null)
                _focusController.ClearFocus();
        }

        /// <summary>
        /// Clears movement and stored placement and teleports to the spawn point. It then walks to
        /// the optional target with zero tolerance, so onComplete fires either here or from that
        /// move.
        /// </summary>
        public void SpawnAt(ISpawnPoint spawnPoint, ApplicationActionCompleteCallback onComplete = null)
        {
            ResetMove();
            ClearPlacement();

            if (PlaceAt(spawnPoint.Position, spawnPoint.Rotation) == false)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }

            if (spawnPoint.Target.HasValue)
                MoveCloseTo(spawnPoint.Target.Value, 0, onComplete);
            else
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);
            }
        }

		public bool PlaceAt(Transform pos)
		{
			return PlaceAt(pos.position, pos.rotation);
		}

        /// <summary>
        /// Resets the avatar controller before setting the transform, and returns true even when
        /// there is no GameObject.
        /// </summary>
        public bool PlaceAt(Vector3 pos, Quaternion rot)
        {
            if (_avatarCtrl != null)
                _avatarCtrl.Reset();

            if (GameObject != null)
            {
                GameObject.transform.position = pos;
                GameObject.transform.rotation = rot;
            }
            
            return true;
        }

        /// <summary>
        /// Teleports rather than walks; nothing happens when the animation has no known origin.
        /// </summary>
        public void PlaceAtAnimation(string animationName)
        {
            if (_animationProvider != null)
            {
                Vector3 position;
                Quaternion rotation;

                if (_animationProvider.GetAnimationOrigin(animationName, out position, out rotation))
                    PlaceAt(position, rotation);
            }
        }

        /// <summary>
        /// Returns true as soon as the precise move starts, not when it ends; MovePreciseTo can
        /// still report Failed through onComplete if the character is not mobile.
        /// </summary>
        public bool MoveToAnimationOrigin(string animationName, ApplicationActionCompleteCallback onComplete = null)
        {
            if (_animationProvider != null)
            {
                Vector3 position;
                Quaternion rotation;

                if (_animationProvider.GetAnimationOrigin(animationName, out position, out rotation))
                {
                    MovePreciseTo(position, rotation, onComplete);
                    return true;
                }
            }

            if (onComplete != null)
                onComplete(ApplicationActionResult.Failed);

            return false;
        }

        /// <summary>
        /// Walks to the animation origin, and in the move's completion callback forces the
        /// animation whatever the move result was, passing onComplete on to it. It checks only for
        /// a controller and an origin, not IsMobile.
        /// </summary>
        public bool MoveToAndPlayAnimation(string animationName, ApplicationActionCompleteCallback onComplete = null, AnimationStartedEventHanlder onStarted = null)
        {
            Vector3 position;
            Quaternion rotation;

            if (_avatarCtrl != null && _animationProvider != null && 
				_animationProvider.GetAnimationOrigin(animationName, out position, out rotation))
            {
                Path path = CalculatePath(position, false);
                float threshold = 0.0f;

                _avatarCtrl.MoveOnPath(path, threshold, delegate(ApplicationActionResult ar) 
                {
                    PlayAnimation(animationName, true, onComplete);
                    if (onStarted != null)
                        _animationProvider.RegisterAnimationStartedEvent(onStarted);
                });
                // Target rotation and exact position are set after MoveOnPath, in the same order
                // MovePreciseTo uses, both with zero tolerance.
                _avatarCtrl.SetTargetRotation(rotation, 0);
                _avatarCtrl.SetTargetPosition(position);

                return true;
            }
            else
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);

                return false;
            }
        }

        public void AbortMoveToAndPlayAnimation(string AnimationName)
        {
            if (_animationProvider != null)
                _animationProvider.CancelAnimation(AnimationName);
            StopMove();
        }

        public void MovePreciseTo(Vector3 targetPos, Quaternion targetRotation, ApplicationActionCompleteCallback onComplete = null)
        {
            if (IsMobile == false) 
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }
            
            _avatarCtrl.MoveOnPath(CalculatePath(targetPos, false), 0, onComplete);
            _avatarCtrl.SetTargetRotation(targetRotation, 0);
            _avatarCtrl.SetTargetPosition(targetPos);
        }

        /// <summary>
        /// The path is kept on the navmesh, and posTolerance is the arrival threshold given to the
        /// controller.
        /// </summary>
        public void MoveCloseTo(Vector3 targetPos, float posTolerance, ApplicationActionCompleteCallback onComplete = null)
        {
            if (IsMobile == false)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }
            
            _avatarCtrl.MoveOnPath(CalculatePath(targetPos, true), posTolerance, onComplete);
        }

        /// <summary>
        /// Here only rotation has a tolerance and the position threshold is zero; RetireFor calls
        /// this with 30 and an unconstrained path.
        /// </summary>
        public void MoveCloseTo(Vector3 targetPos, Quaternion targetRotation, float rotationTolerance, 
			ApplicationActionCompleteCallback onComplete = null, bool constrainToNavmesh = true)
        {
            if (IsMobile == false)
            {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
                return;
            }
            _avatarCtrl.MoveOnPath(CalculatePath(targetPos, constrainToNavmesh), 0, onComplete);
            _avatarCtrl.SetTargetRotation(targetRotation, rotationTolerance);
        }

        public void MoveDirectly(IControllerAxisProvider axis, ApplicationActionCompleteCallback onComplete = null)
        {
			if (_avatarCtrl != null)
                _avatarCtrl.MovePlayerDriven(axis, onComplete);
			else
			{
				if (onComplete != null)
					onComplete(ApplicationActionResult.Failed);
			}
        }

        public void StopMove()
        {
            if (_avatarCtrl != null)
                _avatarCtrl.StopMove();
        }

        void ResetMove()
        {
            if (_avatarCtrl != null)
                _avatarCtrl.Reset();
        }

        /// <summary>
        /// Persisted first so InitState can restore it, and persisted even without an avatar
        /// controller.
        /// </summary>
        public void SetPosture(string posture)
        {
			if (_persistence != null)
				_persistence.SetData("posture", "value", posture);

            if (_avatarCtrl != null)
                _avatarCtrl.SetPosture(posture);
        }

        internal void SetEmotion(string emotion)
        {
			if (_persistence != null)
			{
				_persistence.SetData("emotion", "value", emotion);
                UnityEngine.Debug.LogWarning("Emotion not yet implememted!");
			}
        }

		/// <summary>
		/// Saves position and forward direction as space-separated strings that RestorePlacement
		/// parses; position (1, 0, 2.5) is stored as "1 0 2.5".
		/// </summary>
		internal void StorePlacement()
		{
			// Store
			Vector3 pos = Position;
			Vector3 fwd = ForwardDir;

			if (_persistence != null)
			{
				_persistence.SetData("placement", "position", pos.x + " " + pos.y + " " + pos.z);
				_persistence.SetData("placement", "forward", fwd.x + " " + fwd.y + " " + fwd.z);
			}
		}

		/// <summary>
		/// Parses each stored string into vector components by index. The rotation is rebuilt from
		/// the forward direction alone via FromToRotation from Vector3.forward, so roll about that
		/// axis is not recovered.
		/// </summary>
		internal void RestorePlacement()
		{
			if (HasPlacement())
			{
				// restore from states:
				Vector3 pos = new Vector3();
				int x = 0;
				foreach (string cor in _persistence.GetData("placement", "position", null).Split(' '))
					pos[x++] = float.Parse(cor);

				Vector3 dir = new Vector3();
				x = 0;
				foreach (string cor in _persistence.GetData("placement", "forward", null).Split(' '))
					dir[x++] = float.Parse(cor);


				PlaceAt(pos, Quaternion.FromToRotation(Vector3.forward, dir));
			}
		}
        
        /// <summary>
        /// False when there is no persistence; RestorePlacement checks this before reading the
        /// stored strings.
        /// </summary>
        internal bool HasPlacement()
		{
			if (_persistence != null)
				return _persistence.HasData("placement");
			else
				return false;
        }
        
        /// <summary>
        /// SpawnAt and SpawnRetired call this, so RestorePlacement will not move the character back
        /// to an older spot.
        /// </summary>
        internal void ClearPlacement()
		{
			if (_persistence != null)
				_persistence.ClearData("placement");
		}


        public int GetNavLayerMask()
        {
            return GetNavLayerMask(Application.loadedLevelName);
        }

        /// <summary>
        /// Returns 1 when there is no character asset; otherwise the current CharacterState
        /// supplies the navigation flags for the given scene.
        /// </summary>
        public int GetNavLayerMask(string sceneId)
        {
            if (Character == null)
                return 1;

            return (Character.CurrentState as CharacterState).GetNavigationFlags(sceneId);
        }

        /// <summary>
        /// -1 signals that there is no avatar controller.
        /// </summary>
        public float DistanceToTarget
        {
            get
            {
                if (_avatarCtrl != null)
                    return _avatarCtrl.GetDistanceToTarget();
                else
                    return -1;
            }
        }

        /// <summary>
        /// Falls back to Vector3.forward without an avatar controller, and StorePlacement saves
        /// that value.
        /// </summary>
        public Vector3 ForwardDir
        {
            get
            {
                if (_avatarCtrl == null)
                    return Vector3.forward;
                else
                    return _avatarCtrl.GetForwardDir();
            }
        }

        /// <summary>
        /// Sums horizontal segment lengths, ignoring height: for points (0,0,0), (3,5,4), (3,0,4)
        /// the segments give 5 and 0, so 5.
        /// </summary>
        float EstimatePathLength(Vector3[] path)
        {
            float distance = 0;

            for (int i = 1; i < path.Length; i++)
            {
                Vector3 delta = path[i] - path[i - 1];
                delta.y = 0;
                distance += delta.magnitude;
            }

            return distance;
        }

        /// <summary>
        /// Without a scene manager, a new default Path is handed to the controller.
        /// </summary>
        private Path CalculatePath(Vector3 target, bool constrainToNavmesh)
        {
            if (_manager != null)
                return _manager.FindPath(this, target, constrainToNavmesh);
            else
                return new Path();
        }
        #endregion

		/// <summary>
		/// Disables the Animator and avatar controller before dropping the references; afterwards
		/// the controller checks above take their fallback branches.
		/// </summary>
		internal override void Destroy()
		{
            if (GameObject != null && GameObject.GetComponent<Animator>() != null)
                GameObject.GetComponent<Animator>().enabled = false;
            
            if (_avatarCtrl != null)
            {
                _avatarCtrl.SetEnabled(false);
            }
			_avatarCtrl = null;
			_focusController = null;
			_sampleBuffer = null;
			_speechSource = null;
			base.Destroy();
		}

        /// <summary>
        /// Walks to the off position the manager picks for the new avatar, with 30 degrees rotation
        /// tolerance and no navmesh constraint, and enables that position's obstacle. The retired
        /// flag is set at once, even when no manager or off position is found.
        /// </summary>
        public void RetireFor(SceneCharacter newAvatar)
        {
            if (_manager != null)
            {
                CharacterOffPosition op = _manager.GetOffPosition(this, newAvatar);
                if (op != null)
                {
                    bool constrainToNavmesh = false;
                    MoveCloseTo(op.Position, op.Rotation, 30.0f, null, constrainToNavmesh);
                    _manager.EnableObstacle(op);
                }
            }
            _retired = true;
        }

	    /// <summary>
	    /// Places the character directly at an off position found with unlimited range, after
	    /// clearing movement and stored placement.
	    /// </summary>
	    public void SpawnRetired()
        {
            if (_manager != null)
            {
                CharacterOffPosition op = _manager.GetOffPosition(this, float.MaxValue);
                if (op)
                {
                    ResetMove();
                    ClearPlacement();
                    PlaceAt(op.Position, op.Rotation);
                    _manager.EnableObstacle(op);
                }
                else
                    Debug.LogWarning("[Party] ... no OP to spawn at found!");
            }
            _retired = true;
        }
        
        /// <summary>
        /// Searches within ACTIVATE_MAX_OP_RANGE, forces a walk to the position's target when
        /// mobile, and disables its obstacle, reversing what the retire methods enabled. The
        /// retired flag is cleared in every case.
        /// </summary>
        public void Activate()
        {
            if (_manager != null)
            {
                CharacterOffPosition op = _manager.GetOffPosition(this, ACTIVATE_MAX_OP_RANGE);
                if (op != null)
                {
                    if (op.Target != null && IsMobile)
                        _avatarCtrl.MoveOnPathForceMotion(CalculatePath(op.Target.Value, true));
                    
                    _manager.DisableObstacle(op);
                }
                else
                    Debug.LogWarning("[Party] ... no OP-Target found!");
            }
            
            _retired = false;
        }
    }
}
