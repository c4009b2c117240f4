using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Spawn point of the avatar when the shot changes from FromShot to ToShot.
    /// </summary>
    [AddComponentMenu("GalsaNia/Spawn Point/Shot")]
    public class ShotSpawnPoint : MonoBehaviour, ISpawnPoint
    {
        public string FromShot = "";
        public string ToShot = "";
        public Transform target;

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public Quaternion Rotation
        {
            get { return transform.rotation; }
        }

        /// <summary>
        /// Without a target transform the avatar is only placed here. With one, SpawnAt walks it on
        /// to the target's current position.
        /// </summary>
        public Vector3? Target
        {
            get { return target != null ? target.position : (Vector3?)null; }
        }
    }
}
