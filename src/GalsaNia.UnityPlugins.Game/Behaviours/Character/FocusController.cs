/*
 * Turns a character's neck, head and eyes toward a focus point each frame and adds a nodding
 * motion while the character talks. Update samples the speech provider's audio level into a
 * history and a running average. LateUpdate then rotates the neck and its first child toward the
 * target, adds the talk nod to that child and aims both eyes, on top of the already posed bones.
 * Focus and ClearFocus set the shared focus state that LateUpdate reads each frame, and raise
 * FocusChangedEvent. While the time scale is about zero, both update methods do nothing.
 */
using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	[AddComponentMenu("GalsaNia/Character/Focus")]
	public class FocusController : MonoBehaviour, ISpeachBehaviour
	{
		//settings
		public bool DEBUG_TargetGizmo = false;
		public Transform _targetGizmo = null;
	    public Transform LeftEyeBone = null;
	    public Transform RightEyeBone = null;
	    public Transform NeckBone = null;
		public Transform LookDirBone = null;
		public bool DoHeadFocus = true;
		public bool DoTalkMotion = true;
		public bool DoEyeFocus = true;
		public float FocusDistance = 3f;
		public float IdleFocusZone = 0.5f;
		public float TargetFocusZone = 0.2f;
		public float SaccadesPerSecond = 2.0f;
		public float MaxEyeFocusAngle = 15.0f;
	    public float HeadTurnSpeed = 10f;
	    public float HeadNeckRatio = 0.6f;
		public float MaxHorizontalRotation = 70;
		public float MaxVerticalRotation = 25;
		public float TalkNodStrength = 2;

		//avgTalk
		private float _sampleSum = 0;
		/// <summary>
		/// Running mean of audible levels only; the count is capped at 100 in Update, so each new
		/// sample keeps a weight of about 1/101.
		/// </summary>
		private float _sampleCount = 0;
		private float _avgTalkLevel = 0;

		private ValueHistory _talkLevel = new ValueHistory(1);
		private ContinuousFloat _talkNod = new ContinuousFloat(0, 20);
		/// <summary>
		/// Focus resets its rate of change to 30 * HeadTurnSpeed, which is 300 with the default
		/// speed of 10.
		/// </summary>
		private ContinuousFloat _focusSpeed = new ContinuousFloat(0, 30 * 6); //max 30 ° per Frame --> 30*6 % per second

		/// <summary>
		/// Saccade state: offset length and angle chosen by UpdateRandomFocus, plus the seconds
		/// left until the next change.
		/// </summary>
		private float _focusZoneOffset = 0;
		private float _focusZoneAngle = 0;
		private float _nextSaccade = 0;

		private SceneObjectBase _focusTarget = null;
		private Vector3 _focusPosition = Vector3.zero;
		private bool _focusEnabled = false;
		/// <summary>
		/// Eased head rotation delta, moved toward the constrained target by UpdateHeadRotation and
		/// split between neck and head.
		/// </summary>
		private Quaternion _localHeadRotation = Quaternion.identity;

		private ISpeachProvider _speaker;
		internal delegate void FocusEventHandler(bool enabled);
		internal event FocusEventHandler FocusChangedEvent;

		public void SetSpeechProvider(ISpeachProvider provider){_speaker = provider;}

		public bool IsFocusEnabled(){return _focusEnabled;}
		public void ClearFocus()
		{
			_focusTarget = null;
			_focusEnabled = false;
			if(FocusChangedEvent != null)
				FocusChangedEvent(false);
		}
		public void Focus(Vector3 targetPosition)
		{
			_focusEnabled = true;
			_focusTarget = null;
			_focusPosition = targetPosition;
			_focusSpeed.ChangePerSecond = 30 * HeadTurnSpeed;
			if(FocusChangedEvent != null)
				FocusChangedEvent(true);
		}
		public void Focus(SceneObjectBase focusTarget)
		{
			_focusEnabled = true;
			_focusTarget = focusTarget;
			// The target must be non-null. The position is cached here, but LateUpdate re-reads
			// GetFocusPosition every frame while a target is set, so a moving object is followed.
			_focusPosition = _focusTarget.GetFocusPosition();
			_focusSpeed.ChangePerSecond = 30 * HeadTurnSpeed;
			if(FocusChangedEvent != null)
				FocusChangedEvent(true);
		}

		public void Destroy()
		{
			_focusTarget = null;
		}

		// Update is called once per frame
		public void Update () 
		{
			//if game is paused, ignore update
			if(Mathf.Approximately(Time.timeScale, 0f)){
				return;
			}

			//update audiolevel history
			if(_speaker != null)
			{
				var cur = _speaker.GetCurrentAudioLevel();
				_talkLevel.Record(cur);

	        	// Near-silent frames still go into the history but not into the average, so pauses
	        	// do not pull it down.
	        	if(cur > 0.01f)
				{
					_sampleSum += cur;
					++_sampleCount;

		         	_avgTalkLevel = _sampleSum/_sampleCount;

					// Rescaling the sum to 100 * average keeps the mean unchanged. The next sample
					// x then gives (100a + x) / 101.
					if(_sampleCount > 100)
					{
						_sampleCount = 100.0f;
						_sampleSum = 100.0f * _avgTalkLevel;
					}
				}
			}
		}

		// LateUpdate is called once per frame
		public void LateUpdate () 
		{
			//if game is paused, ignore update
			if(Mathf.Approximately(Time.timeScale, 0f)){
				return;
			}

	        //show ball at focus target
	        if(DEBUG_TargetGizmo)
			{
				if(_targetGizmo == null)
				{
					//create target ball
					var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);

					_targetGizmo = ball.transform;
	            	_targetGizmo.localScale = new Vector3(0.1f, 0.1f, 0.1f);
				}

				if(_focusEnabled)
				{
					var targetPos = _focusTarget != null ? _focusTarget.GetFocusPosition() : _focusPosition;
					_targetGizmo.renderer.enabled = true;
					_targetGizmo.position = targetPos;
				}else
					_targetGizmo.renderer.enabled = false;
			}
	        
	            //head focus target
	        var neckchild = NeckBone != null ? NeckBone.GetChild(0) : null;
	        // The neck's first child is treated as the head bone.
	        if(DoHeadFocus && NeckBone != null && neckchild != null)
			{
				if(_focusEnabled)
				{
					//calculating focus targetpos and delta headrot
					var targetPos = _focusTarget != null ? _focusTarget.GetFocusPosition() : _focusPosition;
					// LookDirBone must be set whenever head focus runs. Its forward axis is taken
					// as the current facing.
					Vector3 currentDirection = LookDirBone.forward;
					Vector3 targetDirection = targetPos - LookDirBone.transform.position;

					Quaternion rotationDelta = Quaternion.FromToRotation(currentDirection, targetDirection);
					rotationDelta = ConstrainHeadRotation(rotationDelta);
					UpdateHeadRotation(rotationDelta);
				}
				else
					UpdateHeadRotation(Quaternion.identity);

				//split local head rotation between neck and head
				NeckBone.rotation = Quaternion.Slerp(Quaternion.identity, _localHeadRotation, 1-HeadNeckRatio) * NeckBone.rotation;
				neckchild.rotation = Quaternion.Slerp(Quaternion.identity, _localHeadRotation, HeadNeckRatio) * neckchild.rotation;
			}
			
			//talk motion (only while talking)
			if(DoTalkMotion && _avgTalkLevel > 0.01f && neckchild != null)
			{
				string dbg = "[Frame: " + Time.frameCount + " TimeSinveLevelLoad:"+Time.timeSinceLevelLoad+" DeltaTime:"+Time.deltaTime+"]";

				var time = Time.timeSinceLevelLoad;
				if(float.IsNaN(_avgTalkLevel))
					Debug.Log(dbg + " _avgTalkLevel is NAN!");
				//calculate average change of talklevel (in interval defined by time)
	        	float cal = (_talkLevel.GetMean(time-0.15f,time) - _talkLevel.GetMean(time-0.4f,time-0.15f)) / _avgTalkLevel;

				if(float.IsNaN(cal))
					Debug.Log(dbg + " cal is NAN!");
				//target rot objective based on avg talkl evel gradient
	        	float talkIncremental = 20 * cal;
	        	// Small or negative changes are scaled by 5|cal|. For example, cal 0.1 gives 2 *
	        	// 0.5 = 1, cal -0.3 gives -6 * 1.5 = -9, and cal 0.5 stays 10.
	        	if(cal < 0.2f)
	        		talkIncremental *= 5*Math.Abs(cal);

				//target rot speed based on normal translevel
	        	float speed = Math.Min(25, 3 + 15*cal*cal);

				if(float.IsNaN(speed))
					Debug.Log(dbg + " changePerSecond is NAN!");
				//change internal "nod" var
	        	_talkNod.Change(talkIncremental, Time.deltaTime, speed);

				if(float.IsNaN(_talkNod.Value))
					Debug.Log(dbg + " _talkNod is NAN!");
	        	
				// The axis is horizontal and sweeps around world up at roughly 90° per second with
				// a sine wobble, so the nod direction keeps drifting.
				float rotation = (Time.timeSinceLevelLoad + Mathf.Sin(Time.timeSinceLevelLoad*0.3f)) * 90;
				if(float.IsNaN(rotation))
					Debug.Log(dbg + " rotation is NAN!");
				Vector3 axis = Quaternion.AngleAxis(rotation, Vector3.up) * Vector3.forward;

				// With the default strength of 2, a nod value of 10 gives 20°; the clamp stops it
				// at ±25°.
				float angle = Mathf.Clamp(TalkNodStrength * _talkNod.Value, -25, 25);

				if(float.IsNaN(angle))
					Debug.Log(dbg + " angle is NAN!");
				//apply it
				neckchild.Rotate(axis, angle);
			}

			//eye focus
			if(DoEyeFocus && LeftEyeBone != null && RightEyeBone != null)
			{
				UpdateRandomFocus();

				var target = CalculateFocusPos(true);

				// Each eye's negative right axis counts as its gaze. Turning both eyes to the same
				// point makes them converge.
				var rot = Quaternion.FromToRotation(-LeftEyeBone.right, target - LeftEyeBone.position);
	            LeftEyeBone.rotation = rot * LeftEyeBone.rotation;
				rot = Quaternion.FromToRotation(-RightEyeBone.right, target - RightEyeBone.position);
	            RightEyeBone.rotation = rot * RightEyeBone.rotation;
			}
		}
		/// <summary>
		/// Converts the delta to signed Euler angles. Yaw is scaled down to MaxHorizontalRotation.
		/// x and z are scaled together so that |x| + |z| stays within MaxVerticalRotation while
		/// keeping their ratio: x 20 and z 10 with a limit of 25 become about 16.7 and 8.3.
		/// </summary>
		private Quaternion ConstrainHeadRotation(Quaternion dr)
		{
			//neck
			Vector3 rotOffset;
			float angle;
	        dr.ToAngleAxis(out angle, out rotOffset);
	        Vector3 angles = dr.eulerAngles;
			angles.x = Mathf.DeltaAngle(0, angles.x);
			angles.y = Mathf.DeltaAngle(0, angles.y);
			angles.z = Mathf.DeltaAngle(0, angles.z);
	        float afromy = Math.Abs(angles.y);
			float afromxz = Math.Abs(angles.x) + Math.Abs(angles.z);
	        if(afromy > MaxHorizontalRotation)
				angles.y = angles.y * (MaxHorizontalRotation/afromy);
	        if(afromxz > MaxVerticalRotation)
			{
				angles.z = angles.z * (MaxVerticalRotation/afromxz);
				angles.x = angles.x * (MaxVerticalRotation/afromxz);
			}
		    return Quaternion.Euler(angles);
		}
		/// <summary>
		/// The desired speed is HeadTurnSpeed degrees per second per degree still to turn, capped
		/// at 90 * HeadTurnSpeed, which eases out near the target. _focusSpeed ramps toward it at a
		/// limited rate and the smaller value is used. For example, at speed 10 with 20° left, p is
		/// 200; if the ramp has only reached 100, the head turns 100 * dt.
		/// </summary>
		private void UpdateHeadRotation(Quaternion targetRotation)
		{
			var dt = Time.deltaTime;
			var dr = Quaternion.Angle(targetRotation, _localHeadRotation);
			var p = Math.Min(HeadTurnSpeed * dr, 90 * HeadTurnSpeed);

			_focusSpeed.Change(p, dt);

	        var s = Math.Min(p, _focusSpeed.Value);
			_localHeadRotation = Quaternion.RotateTowards(_localHeadRotation, targetRotation, s * dt);
		}

		/// <summary>
		/// Starts from the left eye's current gaze and switches to the target only when it lies
		/// within MaxEyeFocusAngle. Otherwise the eyes look at a point FocusDistance straight
		/// ahead. A saccade offset of length _focusZoneOffset is added, turned by _focusZoneAngle
		/// around an axis perpendicular to world right and the gaze.
		/// </summary>
		private Vector3 CalculateFocusPos(bool applyFocusZone)
		{
			Vector3 focusDir = -LeftEyeBone.right;
			Vector3 center = 0.5f * (LeftEyeBone.position + RightEyeBone.position);
			Vector3 focusZoneAxis = Vector3.zero;

			//if focus is enabled, change angle towords direction of the object
			var actualDir = focusDir;
			if(_focusEnabled)
			{
				Vector3 target = _focusTarget != null ? _focusTarget.GetFocusPosition() : _focusPosition;
				if(Vector3.Angle(focusDir, target - center) < MaxEyeFocusAngle)
					actualDir = (target - center).normalized;
			}

			//apply offset with focusZone rotation
			Vector3 focusPos = center + FocusDistance * actualDir;
			focusZoneAxis = Vector3.Cross(Vector3.right, actualDir).normalized;
			if(applyFocusZone)
				focusPos += Quaternion.AngleAxis(_focusZoneAngle, focusZoneAxis) * (_focusZoneOffset * actualDir);

			return focusPos;
		}

		/// <summary>
		/// Counts down and, on expiry, picks a new offset and angle.
		/// </summary>
		private void UpdateRandomFocus()
		{
			_nextSaccade -= Time.deltaTime;
			if(_nextSaccade < 0)
			{
				// The zone is narrower while focused, keeping the eyes closer to the target.
				_focusZoneOffset = UnityEngine.Random.Range(0f, _focusEnabled ? TargetFocusZone : IdleFocusZone);
				_focusZoneAngle = UnityEngine.Random.Range(0f, 360f);
				var averageTime = 1 / SaccadesPerSecond;
				// The next interval is uniform in 0.5 to 1.5 times the mean. At 2 saccades per
				// second that is 0.25 to 0.75 s.
				_nextSaccade = UnityEngine.Random.Range(0.5f * averageTime, 1.5f * averageTime);
			}
		}
	}
}
