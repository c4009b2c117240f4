using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
  
  /// <summary>
  /// Editor-side mirror of a NinePatch. OnPush copies these fields into the patch and OnPull reads
  /// them back.
  /// </summary>
  internal class NinePatchProperties : DrawableProperties
  {
    /// <summary>
    /// Null when Target is not a NinePatch. OnPush and OnPull would then throw on first access.
    /// </summary>
    public NinePatch Patch
    {
      get { return this.Target as NinePatch; }
    }
    
    /// <summary>
    /// The left edge margin on the 9-patch.
    /// </summary>
    public int MarginLeft = 10;

    /// <summary>
    /// The right edge margin on the 9-patch.
    /// </summary>
    public int MarginRight = 10;

    /// <summary>
    /// The top edge margin on the 9-patch.
    /// </summary>
    public int MarginTop = 10;

    /// <summary>
    /// The bottom edge margin on the 9-patch.
    /// </summary>
    public int MarginBottom = 10;
    
    /// <summary>
    /// The default region spans 0 to 1 on both axes.
    /// </summary>
    public Rect SourceRegion = new Rect(0f, 0f, 1f, 1f);
    
    public Texture Texture = null;
    
    public float Saturation = 1.0f;
    
    /// <summary>
    /// Exposes the NinePatch's properties to the Unity editor.
    /// </summary>
    protected override void OnPush()
    {
      // Base properties are pushed first, then the nine-patch specific values.
      base.OnPush();
      this.Patch.SourceRegion = this.SourceRegion;
      this.Patch.TextureAtlas = this.Texture;
      this.Patch.Saturation = this.Saturation;
      this.Patch.MarginLeft = this.MarginLeft;
      this.Patch.MarginRight = this.MarginRight;
      this.Patch.MarginTop = this.MarginTop;
      this.Patch.MarginBottom = this.MarginBottom;
    }

    /// <summary>
    /// Accepts changes to the same NinePatch properties made in the Unity editor.
    /// This is done when it needs to be changed.
    /// </summary>
    protected override void OnPull()
    {
      base.OnPull();
      this.SourceRegion = this.Patch.SourceRegion;
      this.Texture = this.Patch.TextureAtlas;
      this.Saturation = this.Patch.Saturation;
      this.Patch.Saturation = this.Saturation;
      this.MarginLeft = this.Patch.MarginLeft;
      this.MarginRight = this.Patch.MarginRight;
      this.MarginTop = this.Patch.MarginTop;
      this.MarginBottom = this.Patch.MarginBottom;
    }
  }
}
