namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Handler for changes of the quality level.
    /// </summary>
    public delegate void QualityChangedEventHandler(object sender, QualityManager.QualityLevel e);
}
