using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Data class for DreamFX parameters.
    /// </summary>
    public class DreamFXParameters
    {
        /// <summary>
        /// Getter and Setter for <see cref="DreamEffectTexture"/> used in <see cref="DreamFX"/>
        /// </summary>
        public DreamEffectTexture Texture { get; set; }
        /// <summary>
        /// Getter and Setter for distortion factor used in <see cref="DreamFX"/>
        /// </summary>
        public float Distortion { get; set; }
        /// <summary>
        /// Getter and Setter for falloff factor used in <see cref="DreamFX"/>
        /// </summary>
        public float Falloff { get; set; }
    }
}
