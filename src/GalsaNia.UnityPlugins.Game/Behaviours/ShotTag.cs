/*
 * Marks a GameObject with a string tag and a default enabled or disabled state; a new tag starts
 * as Enabled with an empty tag.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("GalsaNia/Shot Tag")]
    public class ShotTag : MonoBehaviour
    {
        public enum DefaultState
        {
            Enabled,
            Disabled
        }

        public DefaultState Default = DefaultState.Enabled;
        public string Tag = "";
    }
}
