/*
 * Drives a character's idle body language. While the character stands still with no outside focus,
 * a timer counts up; past a threshold it picks a weighted-random next action based on the previous
 * one: look at an interactable, look at the camera or the avatar, or play an idle animation
 * variant. Each action sets focus through FocusController, turns the body through AvatarController
 * and re-rolls the timer, and while walking the character looks a little ahead along its path.
 * Updates wait until the SceneManager injected through SetComponent reports a completed scene
 * change, and _isFocusSetByThis keeps the controller from clearing focus that something else set.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 1591

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	[AddComponentMenu("GalsaNia/Character/Idle")]
	[RequireComponent(typeof(AvatarController))]
	[RequireComponent(typeof(FocusController))]
	public class IdleBehaviorController : CharacterBehaviour, IApplicationComponentBehaviour<SceneManager>, IApplicationComponentBehaviour<CameraManager>
	{
		private enum IdleBehavior
		{
			None,
			LookAtItems,
			PlayIdleVariation,
			LookAtCamera,
			LookAtAvatar
		}

		FocusController _focusCtrl = null;
		AvatarController _walkCtrl = null;
		SceneManager _sceneMgr = null;
		CameraManager _camMgr = null;

		AbstractAnimationProvider _animationProvider = null;

		float _idleTimer = 0.0f;
		string _lastRandomIdle = "";
		/// <summary>
		/// True only while the current focus was set here. OnFocusChanged resets it, and each
		/// action sets it after calling Focus, so a change event raised during that call cannot
		/// leave it false.
		/// </summary>
		bool _isFocusSetByThis = false;
		bool _sceneChangeComplete = false;
		IdleBehavior _currentIdleBehavior = IdleBehavior.None;

		public void Awake()
		{
			_focusCtrl = gameObject.GetComponent<FocusController>();
			_focusCtrl.FocusChangedEvent += OnFocusChanged;

			_walkCtrl = gameObject.GetComponent<AvatarController>();

			_animationProvider = gameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider;
		}

		/// <summary>
		/// Seconds of idling before the next action: unreachable without an owner, immediate (0)
		/// for a retired owner, and 4 otherwise.
		/// </summary>
		public float NextIdleThreshold
		{
			get
			{
				if (Owner == null) return float.MaxValue;
				if (Owner.IsRetired) return 0.0f;

				return 4.0f;
			}
		}

		/// <summary>
		/// Sets the timer below the threshold so the next action comes after min..max seconds. With
		/// a threshold of 4 and a roll of 5 the timer becomes -1, which needs 5 seconds to pass 4.
		/// </summary>
		public void RollIdleTimer(float min, float max)
		{
			_idleTimer = -Random.Range(min, max) + NextIdleThreshold;
		}

		public void Update()
		{
			if (!_sceneChangeComplete)
				return;

			if (Owner == null)
				return;

			if (IsIdleUnfocused())
			{
				_idleTimer += Time.deltaTime;
				if (_idleTimer > NextIdleThreshold)
				{
					ClearFocus();
					IdleBehavior idleBehavior = ChoseIdleBeavior();
					// When the choice is None, nothing re-rolls the timer, so it stays above the
					// threshold and a new choice is drawn next frame; LookAtCamera without a
					// camera behaves the same way.
					ExecuteIdleBehavior(idleBehavior);
				}
			}
			else
			{
				// Any movement or foreign focus restarts the idle cycle from the None weighting.
				_idleTimer = 0.0f;
				_currentIdleBehavior = IdleBehavior.None;

				if (IsWalkingUnfocused()) LookAtPath();
				else ClearFocus();
			}
		}

		void ExecuteIdleBehavior(IdleBehavior idleBehavior)
		{
			switch (idleBehavior)
			{
				case IdleBehavior.LookAtItems:
					// Read before _currentIdleBehavior is overwritten below, so a second look at
					// items in a row only picks objects within the turn threshold.
					var avoidTurning = _currentIdleBehavior == IdleBehavior.LookAtItems;
					LookAtRandomItem(avoidTurning);
					break;
				
				case IdleBehavior.PlayIdleVariation:
					PlayRandomIdle();
					break;
				
				case IdleBehavior.LookAtCamera:
					LookAtCamera();
					break;
					
				case IdleBehavior.LookAtAvatar:
					LookAtAvatar();
					break;
			}
			
			_currentIdleBehavior = idleBehavior;
		}

		IdleBehavior ChoseIdleBeavior()
		{
			// The integer range is 0..99, so each comparison below is a percentage. After
			// LookAtItems the odds are 30% items, 20% camera or avatar, 30% idle variant and 20%
			// none; after an idle variant, another variant cannot follow.
			int idleChance = Random.Range(0, 100);

			switch (_currentIdleBehavior)
			{
				case IdleBehavior.LookAtItems:
					if (idleChance < 30)
						return IdleBehavior.LookAtItems;
					if (idleChance < 50)
						return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					if (idleChance < 80)
						return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
					
				case IdleBehavior.PlayIdleVariation:
					if (idleChance < 40)
						return IdleBehavior.LookAtItems;
					if (idleChance < 60)
						return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					return IdleBehavior.None;
					
				case IdleBehavior.LookAtCamera:
				case IdleBehavior.LookAtAvatar:
					if (idleChance < 50)
						return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					if (idleChance < 70)
						return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
					
				default:
					if (idleChance < 25)
						return IdleBehavior.LookAtItems;
					else if (idleChance < 50)
						return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					else if (idleChance < 75)
						return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
			}
		}

		void LookAtAvatar()
		{
			SceneCharacter avatar = _sceneMgr.GetAvatarCharacter();
			if (avatar != null)
			{
				_focusCtrl.Focus(avatar);
				_walkCtrl.SetTargetOrientation(avatar.GetFocusPosition(), _walkCtrl.TurnThreshold);
				_isFocusSetByThis = true;
			}
			RollIdleTimer(4.0f, 7.0f);
		}

		void LookAtCamera()
		{
			if (_camMgr == null || _camMgr.CurrentCamera == null)
				return;

			Camera camera = _camMgr.CurrentCamera.Camera;
			Vector3 cameraPosition = camera.transform.position;
			_focusCtrl.Focus(cameraPosition);
			_walkCtrl.SetTargetOrientation(cameraPosition, _walkCtrl.TurnThreshold);
			_isFocusSetByThis = true;
			RollIdleTimer(4.0f, 7.0f);
		}

		void PlayRandomIdle()
		{
			var animationList = _animationProvider.GetAnimations()
				.Where(name => name.StartsWith("idlevar_"))
				.ToList();
            
			// Drops the variant played last time so it is not repeated. If the only variant was
			// just played, nothing plays, though the timer is still re-rolled.
			animationList.Remove(_lastRandomIdle);
			
			if (animationList.Count > 0)
			{
				var index = Random.Range(0, animationList.Count);
				_lastRandomIdle = animationList[index];
				_animationProvider.PlayAnimation(_lastRandomIdle, false, null);
			}
			
			RollIdleTimer(5.0f, 6.0f);
		}

		void ClearFocus()
		{
			if (_isFocusSetByThis)
			{
				_focusCtrl.ClearFocus();
				_isFocusSetByThis = false;
			}
		}

		bool IsWalkingUnfocused()
		{
			if (!_walkCtrl.IsWalking) return false;
			if (!_focusCtrl.IsFocusEnabled()) return true;
			if (_isFocusSetByThis) return true;
			return false;
		}

		bool IsIdleUnfocused()
		{
			// Idle behaviour only runs when the scene control allows interaction and the character
			// is standing, and the focus must be either off or set here.
			if (_sceneMgr == null || _sceneMgr.Control == null || !_sceneMgr.Control.MayInteract()) return false;
			if (_walkCtrl.GetMotionState() != MotionState.Idle) return false;
			if (!_focusCtrl.IsFocusEnabled()) return true;
			if (_isFocusSetByThis) return true;
			return false;
		}

		float TargetDeltaRotation(SceneObjectBase obj)
		{
			Vector3 currentOrientation = _walkCtrl.GetForwardDir();
			Vector3 newOrientation = obj.GetFocusPosition() - _walkCtrl.GetPosition();
			// Flattening the target direction measures only the yaw; the result is the absolute
			// turn in degrees, from 0 to 180.
			newOrientation.y = 0.0f;
			Quaternion delta = Quaternion.FromToRotation(currentOrientation, newOrientation);
			return System.Math.Abs(Mathf.DeltaAngle(0.0f, delta.eulerAngles.y));
		}

		void LookAtRandomItem(bool avoidTurning)
		{
			if (_sceneMgr != null)
			{
				var objectList = _sceneMgr.GetInteractableObjects().ToList();
				if (avoidTurning)
					objectList.RemoveAll(obj => TargetDeltaRotation(obj) > _walkCtrl.TurnThreshold);

				if (objectList.Count > 0)
				{
					var obj = objectList.ElementAt(Random.Range(0, objectList.Count));
					_focusCtrl.Focus(obj);
					_isFocusSetByThis = true;
					_walkCtrl.SetTargetOrientation(obj.GetFocusPosition(), _walkCtrl.TurnThreshold);
				}
			}

			RollIdleTimer(4.0f, 6.0f);
		}

		void LookAtPath()
		{
			// Beyond 2 units from the target, the character looks at a point 2 units ahead, raised
			// by 1; closer in, it drops the focus.
			if (_walkCtrl.GetDistanceToTarget() > 2.0f)
			{
				Vector3 focusPosition = _walkCtrl.GetAheadPosition(2.0f);
				focusPosition.y += 1.0f;
				_focusCtrl.Focus(focusPosition);
				_isFocusSetByThis = true;
			}

			else
				_focusCtrl.ClearFocus();
		}

		void OnFocusChanged(bool enabled)
		{
			_isFocusSetByThis = false;
		}

		void OnSceneChangeComplete(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request, GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeActions actions)
		{
			_sceneChangeComplete = true;
		}

		void OnSceneChangeRequested(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request, GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeActions actions)
		{
			_sceneChangeComplete = false;
		}

		/// <summary>
		/// Subscribes to the scene-change events that gate Update; OnDestroy removes these
		/// handlers.
		/// </summary>
		public void SetComponent(SceneManager component)
		{
			_sceneMgr = component;
			_sceneMgr.SceneChangeComplete += OnSceneChangeComplete;
			_sceneMgr.SceneChangeRequested += OnSceneChangeRequested;
		}

		public void SetComponent(CameraManager camMgr)
		{
			_camMgr = camMgr;
		}

		public void OnDestroy()
		{
			if (_sceneMgr != null)
			{
				_sceneMgr.SceneChangeComplete -= OnSceneChangeComplete;
				_sceneMgr.SceneChangeRequested -= OnSceneChangeRequested;
			}
		}
	}
}
