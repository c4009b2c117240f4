using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    /// <summary>
    /// Focus Constraint host wich provides all neccessary methods.
    /// </summary>
    public interface IFocusHost
    {
        /// <summary>
        /// Get track pos.
        /// </summary>
        /// <returns>floot value defining the track position.</returns>
        float GetBestTrackPos(Vector3 target);

        /// <summary>
        /// Sample the track and translate the values into camera position and rotation.
        /// </summary>
        /// <param name="trackPos">TrackPosition from where to get the Position and rotation.</param>
        /// <param name="camPosition">Camera position at specified track position.</param>
        /// <param name="camRotation">Camera rotation at specified track position.</param>
        void SampleTrack(float trackPos, out Vector3 camPosition, out Quaternion camRotation);


        /// <summary>
        /// Defines the target position where the Camera should look at.
        /// </summary>
        /// <param name="smooth">true to get smoothed position, false for raw position.</param>
        /// <returns>Target position.</returns>
        Vector3 GetFocusTargetPosition(bool smooth);

    }
}
