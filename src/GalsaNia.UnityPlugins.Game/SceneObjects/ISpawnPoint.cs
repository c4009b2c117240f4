using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Interface for spawn entities.
    /// </summary>
    public interface ISpawnPoint
    {
        /// <summary>
        /// Position of the spawn entity.
        /// </summary>
        Vector3 Position { get; }
        /// <summary>
        /// Rotation of the spawn entity.
        /// </summary>
        Quaternion Rotation { get; }
        /// <summary>
        /// Target position.
        /// </summary>
        Vector3? Target { get; }
    }

}
