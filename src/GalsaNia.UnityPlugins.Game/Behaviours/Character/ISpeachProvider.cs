namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    /// <summary>
    /// Provides the speech state of a character.
    /// </summary>
    public interface ISpeachProvider
    {
        /// <summary>
        /// Returned as a float; the interface fixes no range or scale.
        /// </summary>
        float GetCurrentAudioLevel();

        bool IsTalking { get; }
    }
}
