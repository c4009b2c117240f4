using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [AddComponentMenu("GalsaNia/Audio/StepSound Ground Type")]
    [RequireComponent (typeof(Collider))]
    /// <summary>
    /// sets the ground type for this ( and child element ) to use for step sound emittance
    /// </summary>
    public class StepSoundGroundSource : MonoBehaviour
    {
        public string type = "default";

        public void Start()
        {
            // Overrides the layer set in the editor at start, so a layer named Groundtype must
            // exist in the project.
            gameObject.layer = LayerMask.NameToLayer("Groundtype");
        }
    }
}
