namespace GalsaNia.UnityPlugins.Game.View.iOS
{
  /// <summary>
  /// The title screen on touch devices: asks for a touch instead of a key.
  /// </summary>
  public class IOSStartScreenView : StartScreenView
  {
    public IOSStartScreenView(AbstractGameApplication application) : base(application) { }

    protected override string GetTextKey()
    {
      return "startscreen_touch";
    }
  }
}
