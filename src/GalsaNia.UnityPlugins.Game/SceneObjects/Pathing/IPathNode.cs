using GalsaNia.Game.Core.Util;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
    /// <summary>
    /// Definition of a path point.
    /// </summary>
    public interface IPathNode
    {
        /// <summary>
        /// Position of the node.
        /// </summary>
        Vector3 TargetPosition { get; }

        /// <summary>
        /// Calculate the distance beetween position and the path node
        /// </summary>
        /// <param name="pos">Other position</param>
        /// <returns>Distance between in meters.</returns>
        float Distance(Vector3 pos);
    }
}
