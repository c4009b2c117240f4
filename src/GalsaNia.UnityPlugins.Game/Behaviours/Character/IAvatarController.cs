/*
 * Contract for controlling an avatar in the scene. Movement can be requested along a Path within a
 * position tolerance, driven by player input from an IControllerAxisProvider, or set directly as a
 * target rotation, position or orientation. StopMove ends movement. The rest are queries for
 * motion state, transform data, timing and distance.
 */
using UnityEngine;

using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    /// <summary>
    /// Extends ISpeachBehaviour, so every avatar controller must also accept an ISpeachProvider
    /// through SetSpeechProvider.
    /// </summary>
    public interface IAvatarController : ISpeachBehaviour
    {
        /// <summary>
        /// Whether the avatar can currently move.
        /// </summary>
        bool IsMobile { get; }

        /// <summary>
        /// Whether the avatar currently is idle.
        /// </summary>
        bool IsIdle { get; }

        /// <summary>
        /// Whether the avatar is currently walking.
        /// </summary>
        bool IsWalking { get; }

        void SetEnabled(bool value);
    
        void Reset();

        void StopMove();

        float GetAvatarAngleViewSpace();

        float GetAnimationNormalizedTime(AnimationClip clip = null);
        float GetDistanceToTarget();
       
        float GetTurnThreshold();

        /// <summary>
        /// The callback defaults to null, so completion reporting is optional; when supplied, it
        /// receives Success, Canceled or Failed.
        /// </summary>
        void MoveOnPath(Path path, float posTolerance, ApplicationActionCompleteCallback callback = null);

        void MoveOnPathForceMotion(Path path);
        
        void SetTargetRotation(Quaternion rot, float tolerance = 0.0f);

        void SetTargetPosition(Vector3 pos);

        void SetTargetOrientation(Vector3 targetPosition, float tolerance = 0.0f);

        void MovePlayerDriven(IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null);

        void SetPosture(string posture);

        MotionState GetMotionState();

        Vector3 GetPosition();

        Quaternion GetRotation();

        Vector3 GetForwardDir();
    }
}
