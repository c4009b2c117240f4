/*
 * Defines the contract between a driver and a wrapper around a Unity Animator. IMecaWrapper.Update
 * takes an IMecaDriver on each call. The driver answers whether a stand turn, turn around, walk,
 * step, stop, animation or talk gesture is requested. It also supplies the current clip, fade
 * time, step, strafe, move speed, move angle and an optional match target. The wrapper holds the
 * Animator, steer and step ratios and the current MotionState.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    /// <summary>
    /// Motion state of an avatar (support-scripts / implementation).
    /// </summary>
    public enum MotionState
    {
        /// <summary>
        /// Idle is explicitly 0, so it is the default value of any uninitialized MotionState field.
        /// </summary>
        Idle = 0,
        StartSmallStep,
        SmallStep,
        StartWalk,
        Walk,
        StartTurnAround,
        StandTurn,
        StartStandTurn,
        TurnAround,
        Stop,
        PlayAnimation
    }

    /// <remarks>
    /// Used by support-scripts / implementation.
    /// </remarks>
    public interface IMecaDriver
    {
        bool IsStandTurnRequested();
        bool IsTurnAroundRequested();
        bool IsWalkRequested();
        bool IsStepRequested();
        bool IsStopRequested();
        bool IsAnimationRequested();
        bool IsTalkGestureRequested();
        bool NextClip();

        #region "UnityEngine.AnimationClip" related methods
        float CurrentClipFadeTime { get; }
        UnityEngine.AnimationClip CurrentClip { get; }
        float Step { get; }
        float Strafe { get; }
        float MoveSpeed { get; }
        float MoveAngle { get; }
        /// <summary>
        /// Both out values are nullable, so position and rotation can be reported independently,
        /// alongside the bool result.
        /// </summary>
        bool IsMatchRequired(out UnityEngine.Vector3? pos, out UnityEngine.Quaternion? rot);
        float MatchScale { get; }
        #endregion
    }

    /// <remarks>
    /// Used by support-scripts / implementation.
    /// </remarks>
    public interface IMecaWrapper
    {
        float SteerRatio { get; set; }
        float StepRatio { get; set; }

        #region "UnityEngine.Animator" related properties and methods
        UnityEngine.Animator Animator { get; set; } 
        #endregion

        void Destroy();
        void Update(IMecaDriver driver);

        float GetNormalizedTime(UnityEngine.AnimationClip clip);
        float GetTime(UnityEngine.AnimationClip clip);
        float GetCurrentActiveStateNormalizedTime();

        MotionState MotionState { get; set; }

        void SetPosture(string posture_name);
    };
}
