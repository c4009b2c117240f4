using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Spawn point of the avatar when a shot change is triggered by the given trigger.
    /// </summary>
    [AddComponentMenu("GalsaNia/Spawn Point/Trigger")]
    public class TriggerSpawnPoint : MonoBehaviour, ISpawnPoint
    {
        public GameObject Trigger;
        public Transform target;

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public Quaternion Rotation
        {
            get { return transform.rotation; }
        }

        public Vector3? Target
        {
            // Without a target transform the avatar is only placed here. With one, SpawnAt walks
            // it on to the target's current position.
            get { return target != null ? target.position : (Vector3?)null; }
        }
    }
}
