using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  /// <summary>
  /// Width and Height are recomputed as base size times the per-axis scale times BaseScale,
  /// truncated to int.
  /// </summary>
  public class GuiSpriteScalable : GuiSprite
  {
    /// <summary>
    /// The base width of the GuiSprite.
    /// </summary>
    public int BaseWidth
    {
      get { return this._baseWidth; }
      set
      {
        // Sets Width directly, so the current scale is not applied until ScaleX is assigned again.
        this.Width = value;
        this._baseWidth = value;
      }
    }

    /// <summary>
    /// The base height of the GuiSprite.
    /// </summary>
    public int BaseHeight
    {
      get { return this._baseHeight; }
      set
      {
        this.Height = value;
        this._baseHeight = value;
      }
    }

    #region Fields

    /// <summary>
    /// The base scale of the GuiSprite.
    /// </summary>
    protected float _baseScale = 1.0f;

    /// <summary>
    /// The scale of the width of the GuiSprite.
    /// </summary>
    protected float _scaleX = 1.0f;
    
    /// <summary>
    /// The scale of the height of the GuiSprite.
    /// </summary>
    protected float _scaleY = 1.0f;
    
    /// <summary>
    /// The base width of the GuiSprite.
    /// </summary>
    private int _baseWidth = -1;
    
    /// <summary>
    /// The base height of the GuiSprite.
    /// </summary>
    private int _baseHeight = -1;

    #endregion

    /// <summary>
    /// Create a scalable sprite with a Name argument.
    /// </summary>
    /// <param name="name">Gui Element name.</param>
    public GuiSpriteScalable(string name) : base(name)
    {
    }

    /// <summary>
    /// Create a scalable sprite with a Name argument and pass the initial width and height of the sprite to the constructor.
    /// </summary>
    /// <param name="name">Gui Element name.</param>
    public GuiSpriteScalable(string name, int baseWidth, int baseHeight) : base(name)
    {
      // Only the base size is stored here. Width and Height stay as the base class sets them until
      // a scale is assigned.
      this._baseWidth = baseWidth;
      this._baseHeight = baseHeight;
    }

    /// <summary>
    /// Create a GuiSpriteScalable by passing in a GuiSprite.
    /// </summary>
    /// <param name="sprite">The initial sprite.</param>
    /// <param name="destroySprite">Whether or not to destroy the sprite passed in.</param>
    public GuiSpriteScalable(GuiSprite sprite, bool destroySprite) : base(sprite.Name)
    {
      // All state is copied before the source sprite may be destroyed below, so the copy must come
      // first.
      this._baseWidth = sprite.Width;
      this._baseHeight = sprite.Height;
      this.X = sprite.X;
      this.Y = sprite.Y;
      this.VAnchor = sprite.VAnchor;
      this.VOrigin = sprite.VOrigin;
      this.HAnchor = sprite.HAnchor;
      this.HOrigin = sprite.HOrigin;
      this.Visible = sprite.Visible;
      this.Pickable = sprite.Pickable;
      this.ZDepth = sprite.ZDepth;
      this.TextureAtlas = sprite.TextureAtlas;
      this.Parent = sprite.Parent;

      if (destroySprite)
        sprite.Destroy(AbstractGameApplication.Instance.ResourceManager);

      // Assigning BaseScale reapplies both scales, so Width and Height are rebuilt from the copied
      // base size.
      this.BaseScale = 1.0f;
    }

    /// <summary>
    /// Set the scale of the width of the GuiSprite.
    /// </summary>
    public virtual float ScaleX
    {
      get { return this._scaleX; }
      set
      {
        this._scaleX = value;
        // For example, base 100 with ScaleX 0.75 and BaseScale 1.5 gives 112.5, truncated to 112.
        this.Width = (int)(this._baseWidth * this._scaleX * this._baseScale);
        this.UpdateProperties();
      }
    }

    /// <summary>
    /// Set the scale of the height of the GuiSprite.
    /// </summary>
    public virtual float ScaleY
    {
      get { return this._scaleY; }
      set
      {
        this._scaleY = value;
        this.Height = (int)(this._baseHeight * this._scaleY * this._baseScale);
        this.UpdateProperties();
      }
    }

    /// <summary>
    /// Set both the x and y scale at the same time.
    /// </summary>
    public float Scale
    {
      set
      {
        // Each axis setter calls UpdateProperties, so setting Scale updates properties twice.
        ScaleX = value;
        ScaleY = value;
      }
    }

    /// <summary>
    /// Set the base scale of the GuiSprite.
    /// </summary>
    public virtual float BaseScale
    {
      get { return this._baseScale; }
      set
      {
        this._baseScale = value;
        // Reassigning the current scales makes their setters recompute the size with the new base
        // scale.
        ScaleX = this.ScaleX;
        ScaleY = this.ScaleY;
      }
    }
    
    /// <summary>
    /// Determine what happens when the mouse enters the element.
    /// </summary>
    internal override void MouseEnter()
    {
      base.MouseEnter();
      this.StartEffect("focus");
    }
    
    /// <summary>
    /// Determine what happens when the mouse exits the element.
    /// </summary>
    internal override void MouseLeave()
    {
      base.MouseLeave();
      this.StartEffect("unfocus");
    }
  }
}
