using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Place a party member retires to when it is not the avatar.
    /// An empty Character serves every character, navigationLayer 0 every layer.
    /// </summary>
    [AddComponentMenu("GalsaNia/Character/Off Position")]
    public class CharacterOffPosition : MonoBehaviour, ISpawnPoint
    {
        public string Character = "";
        public int navigationLayer = 0;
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
            // Null when no target is assigned. The position is read on every access, so it follows
            // a moving target.
            get { return target != null ? target.position : (Vector3?)null; }
        }
    }
}
