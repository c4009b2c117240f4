namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Represents objects that can animate into an visual state
    /// </summary>
    public interface IVisualStateUser
    {
        /// <summary>
        /// Gets the scene object identifier.
        /// </summary>
        /// <returns></returns>
        string GetSceneObjectId();
        
        /// <summary>
        /// Gets the visual state.
        /// </summary>
        /// <returns></returns>
        string GetVisualState();
    }
}
