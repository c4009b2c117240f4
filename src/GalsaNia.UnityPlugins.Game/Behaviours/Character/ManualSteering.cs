/*
 * ManualSteering turns left-stick input into locomotion requests and parameters for an avatar.
 * Start installs an axis provider and completion callback, cancelling any earlier run; each Update
 * records the stick into _moveAxis and ends the run with Success once the stick settles, or
 * Canceled if the provider is disabled. The Is...Requested checks and parameter properties read
 * _moveAxis over short time windows before now and convert angles to degrees relative to the
 * avatar's facing. Joystick buttons held at query time limit which requests can fire.
 */
using System;
using GalsaNia.Game.Core.Game;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character {
  public class ManualSteering : IMecaDriver {
    private const float WALK_THRESHOLD = 0.30f;
    private const float MOVE_ANGLE_MIN_MULTIPLIER = 0.85f;

    IControllerAxisProvider _axisProvider;
    ApplicationActionCompleteCallback _callback;

    public ManualSteering(IAvatarController avatar) {
      _reference = avatar;
      _axisProvider = null;
    }

    public void Start(IControllerAxisProvider axisProvider, ApplicationActionCompleteCallback callback) {
      // Aborting first sends Canceled to any callback from an earlier run before it is replaced,
      // so that caller still hears back.
      Abort();
      _axisProvider = axisProvider;
      _callback = callback;
    }

    public void Abort() {
      InvokeCallback(ApplicationActionResult.Canceled);
      _axisProvider = null;
    }

    private void InvokeCallback(ApplicationActionResult result) {
      if (_callback != null) {
        // The field is cleared before the call so that a callback which calls Start or Abort does
        // not reach itself and is not invoked twice.
        ApplicationActionCompleteCallback saveCallback = _callback;
        _callback = null;
        saveCallback(result);
      }
    }

    #region IMecaDriver

    public void Update() {
      if (_axisProvider == null) return;
      
      //Mecanim is paused or physics is paused
      if (Time.timeScale == 0) return;

      if (!_axisProvider.Enabled()) {
        Abort();
      } else {
        float now = Now();
        _moveAxis.Record(_axisProvider.QueryLeftStick().ToUnityVector(), now);

        // Both the live stick and the recorded direction must be below 0.2, so a momentary release
        // does not end the run; clearing the provider also makes IsRequested false.
        if (_axisProvider.QueryLeftStick().Length < 0.2f && _moveAxis.GetDir(0.5f).magnitude < 0.2f) {
          InvokeCallback(ApplicationActionResult.Success);
          _axisProvider = null;
        }
      }
    }

    public float MatchScale { get { return 1f; } }

    public bool IsRequested { get { return _axisProvider != null; } }

    #endregion IMecaDriver

    #region Query stick state

    [Flags]
    enum Modifier {
      Walk = 1,
      Step = 2,
      Turn = 4
    }

    private float Now() {
        // Recording and every query use this same clock, so all the windows below are measured in
        // it.
        return Time.time / Time.timeScale;
    }

    /// <summary>
    /// Holding JoystickButton4 allows only stand turns and JoystickButton5 only steps; with neither
    /// held, walk, turn-around and stand-turn checks can fire but steps cannot.
    /// </summary>
    private Modifier GetModifier() {
      if (Input.GetKey(KeyCode.JoystickButton4))
        return Modifier.Turn;
      else if (Input.GetKey(KeyCode.JoystickButton5))
        return Modifier.Step;
      else
        return Modifier.Walk | Modifier.Turn;
    }

    private float WorldRadianToLocalDegree(float angleRadian) {
      float avatarAngle = _reference.GetAvatarAngleViewSpace();
      // DeltaAngle gives the signed shortest difference, e.g. avatar at 350° and stick at 10°
      // yields 20, not -340.
      return Mathf.DeltaAngle(avatarAngle * Mathf.Rad2Deg, angleRadian * Mathf.Rad2Deg);
    }
    #endregion Query stick state

    #region Start

    public bool IsStandTurnRequested() {
      if ((GetModifier() & Modifier.Turn) != Modifier.Turn)
        return false;
      
      float now = Now();
      float recentOrigin = _moveAxis.GetNudge(now - 0.4f, now);
      
      // A negative result from GetNudge is treated as no nudge in the last 0.4 seconds.
      if (recentOrigin >= 0f) {
        float anchor = _moveAxis.GetDir(recentOrigin, recentOrigin).magnitude;
        float tail = _moveAxis.GetDir(recentOrigin, now).magnitude;
        float head = _moveAxis.GetDir(now - anchor, recentOrigin).magnitude;
        //head is small, tail is med-large, anchor is med-large
        bool nudgeRecent = 0.5 * anchor > head && 0.95 * anchor > tail;
        float angle = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.1f, now));
        // The latest direction must also be more than 30° off the avatar's facing.
        return nudgeRecent && Math.Abs(angle) > 30f;
      }

      return false;
    }

    public bool IsWalkRequested() {
      if ((GetModifier() & Modifier.Walk) != Modifier.Walk)
        return false;

      float now = Now();
      float angle_tail = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.1f, now));
      float angle_head = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.2f, now - 0.1f));
      float tail = _moveAxis.GetDir(now - 0.1f, now).magnitude;
      float head = _moveAxis.GetDir(now - WALK_THRESHOLD, now - 0.1f).magnitude;
      // Walking needs a steady direction, within 15° between the 0.2–0.1 and last 0.1 second
      // windows, and a growing push: earlier magnitude above 0.30 and later magnitude above that.
      return Math.Abs(Mathf.DeltaAngle(angle_tail, angle_head)) < 15f && 
        head > WALK_THRESHOLD && tail > head;
    }

    public bool IsTurnAroundRequested() {
      if ((GetModifier() & Modifier.Walk) != Modifier.Walk)
        return false;

      float now = Now();
      float angle_tail = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.1f, now));
      float angle_head = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.4f, now - WALK_THRESHOLD));
      float tail = _moveAxis.GetDir(now - 0.1f, now).magnitude;
      // Turn-around fires when the latest direction differs by over 120° from the 0.4–0.3 second
      // window and is firm, e.g. a stick flicked from forward to back.
      return Math.Abs(Mathf.DeltaAngle(angle_tail, angle_head)) > 120f && tail > 0.5f;
    }

    public bool IsStepRequested() {
      if ((GetModifier() & Modifier.Step) != Modifier.Step)
        return false;

      float now = Now();
      float tail = _moveAxis.GetDir(now - 0.1f, now).magnitude;
      float head = _moveAxis.GetDir(now - 0.2f, now).magnitude;

      // A step fires when the 0.2-second window outweighs the last 0.1 second, meaning the stick
      // is easing off.
      return head > tail;
    }
    #endregion

    #region End
    public bool IsStopRequested() {
      float now = Now();
      return _moveAxis.GetDir(now - WALK_THRESHOLD, now).magnitude < 0.1f;
    }
    #endregion

    public bool IsAnimationRequested() {
      return false;
    }

    public bool NextClip() {
      return false;
    }

    public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot) {
      pos = null;
      rot = null;
      return false;
    }

    #region Parameters
    public float Step {
      get {
        float now = Now();
        // Step and Strafe split the 0.2–0.1 second direction into sine and cosine parts relative
        // to facing; at 90° with magnitude 0.8, Step is 0.8 and Strafe about 0.
        float angle = Mathf.Deg2Rad * WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.2f, now - 0.1f));
        float earlyMagnitude = _moveAxis.GetDir(now - 0.2f, now - 0.1f).magnitude;
        return Mathf.Sin(angle) * earlyMagnitude;
      }
    }

    public float Strafe {
      get {
        float now = Now();
        float angle = Mathf.Deg2Rad * WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.2f, now - 0.1f));
        float earlyMagnitude = _moveAxis.GetDir(now - 0.2f, now - 0.1f).magnitude;
        return Mathf.Cos(angle) * earlyMagnitude;
      }
    }

    public float MoveSpeed {
      get {
        float now = Now();
        return _moveAxis.GetDir(now - 0.5f, now).magnitude;
      }
    }

    public float MoveAngle {
      get {
        float now = Now();
        float magnitude = _moveAxis.GetDir(now - 0.2f, now).magnitude;
        // The angle is scaled by magnitude clamped to [0.85, 1], e.g. 60° with magnitude 0.5 gives
        // 51°.
        return WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.2f, now))*Mathf.Clamp(magnitude, MOVE_ANGLE_MIN_MULTIPLIER, 1f);
      }
    }

    public Vector3 MotionVector { get { return MoveSpeed*(Quaternion.AngleAxis(MoveAngle, Vector3.up) * _reference.GetForwardDir()); } }

    public AnimationClip CurrentClip { get { return null; } }

    public float CurrentClipFadeTime { get { return 0f; } }

    AxisHistory _moveAxis = new AxisHistory(1f);

    public bool IsTalkGestureRequested() {
      return false;
    }
    #endregion

    #region Reference
    IAvatarController _reference = null;
    #endregion Reference
  }
}
