using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Settings of the scene it is placed in.
    /// </summary>
    [AddComponentMenu("GalsaNia/Scene Settings")]
    public class SceneSettings : MonoBehaviour
    {
        /// <summary>
        /// Only a stored flag; this component does nothing with it itself.
        /// </summary>
        public bool MuteSpeech = false;
    }
}
