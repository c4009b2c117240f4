using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{

  /// <summary>
  /// Adds no fields of its own, so pushing and pulling only run the DrawableProperties behaviour.
  /// </summary>
  internal class OptionSpinnerProperties : DrawableProperties
  {
    public OptionSpinnerProperties() : base() { }

    /// <summary>
    /// Exposes the the <see cref="OptionSpinner" />'s properties to the Unity editor.
    /// </summary>
    protected override void OnPush()
    {
      base.OnPush();
    }

    /// <summary>
    /// Accepts changes to the same <see cref="OptionSpinner" /> properties made in the Unity editor.
    /// This is done when it needs to be changed.
    /// </summary>
    protected override void OnPull()
    {
      base.OnPull();
    }
  }
}
