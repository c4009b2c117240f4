/*
 * AnimationMixer has only an empty constructor and holds no state.
 */
namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    class AnimationMixer
    {
		public AnimationMixer()
		{
		}
    }
}
