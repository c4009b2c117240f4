/*
 * Holds four flags that an image effect can require from the camera. Combine ORs another set into
 * this one, so merged requirements only ever gain flags and never lose them.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    public class ImageEffectRequirement
    {
        public bool Depth;
        public bool Normal;
        public bool HDR;
        public bool BasicFog;

        public ImageEffectRequirement()
        {
        }

        public void Combine(ImageEffectRequirement other)
        {
            Depth |= other.Depth;
            Normal |= other.Normal;
            BasicFog |= other.BasicFog;
            HDR |= other.HDR;
        }
    }
}
