using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Audio;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    /// <summary>
    /// A sound source for playing SFX.
    /// </summary>
    [AddComponentMenu("GalsaNia/Audio/Event Sound Source")]
    public class EventSoundSource : MonoBehaviour
    {
        /// <summary>
        /// Public so Unity serializes it and it can be set in the Inspector.
        /// </summary>
        public string positionName;
    }
}
