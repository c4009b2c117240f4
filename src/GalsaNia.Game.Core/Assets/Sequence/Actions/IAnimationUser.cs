namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Represents objects that contains animations
    /// </summary>
    public interface IAnimationUser
    {
        /// <summary>
        /// Gets the scene object identifier.
        /// </summary>
        /// <returns></returns>
        string GetSceneObjectId();
        
        /// <summary>
        /// Gets the animation.
        /// </summary>
        /// <returns></returns>
        string GetAnimation();
    }
}
