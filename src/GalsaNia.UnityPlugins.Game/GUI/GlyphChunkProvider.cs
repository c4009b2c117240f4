/*
 * Supplies inline icons for a Label's GlyphMesh. GetSpecialChunk sizes an escaped id while the
 * text is split. CreateSpecialChunk spawns a GuiSprite child of the owner during layout and
 * returns how far to move the pen. ClearChunks destroys those sprites before the next rebuild.
 * Sprite pixels and mesh units convert through the owner's Scale.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Image;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  public class GlyphChunkProvider : GlyphMesh.ISpecialChunkProvider
  {
    ImageAtlas _imageAtlas;
    GuiElementFactory _factory;
    Label _owner;
    /// <summary>
    /// Every sprite spawned since the last ClearChunks; this list is what ClearChunks walks to
    /// destroy them.
    /// </summary>
    System.Collections.Generic.List<GuiSprite> _sprites;

    public GlyphChunkProvider(GuiElementFactory factory, ImageAtlas atlas, Label owner)
    {
      this._factory = factory;
      this._imageAtlas = atlas;
      this._owner = owner;
      this._sprites = new System.Collections.Generic.List<GuiSprite>();
    }

    #region ISpecialChunkProvider implementation

    public GlyphMesh.SpecialChunk GetSpecialChunk(string id)
    {
      GlyphMesh.SpecialChunk chunk = new GlyphMesh.SpecialChunk();

      // only do this for registered chunks
      var atlasEntry = _imageAtlas.GetEntry(id);
      // An entry equal to the struct default counts as unregistered, so the chunk keeps the raw id
      // and zero width, and layout reserves no space for it.
      if (!atlasEntry.Equals(default(ImageAtlas.Entry))) {
        chunk.Id = atlasEntry.name;
        // Atlas pixels become mesh units: a 32-pixel-wide entry at Scale 2 reserves 16.
        chunk.Width = atlasEntry.sourceRect.width * (1 / _owner.Scale);

      } else
        chunk.Id = id;
      
      return chunk;
    }

    public float CreateSpecialChunk(Vector2 pos, GlyphMesh.SpecialChunk chunk)
    {
      if (this._factory != null && _imageAtlas != null && _imageAtlas.GetIndex(chunk.Id) >= 0) { // if it exist as image
        Debug.Log("[CHUNK] created specia chunk for " + chunk.Id);
        var image = _factory.Application.ResourceManager.GetInputIcon(chunk.Id);
        Rect sourceRect = new Rect(0, 0, image.width, image.height);
        // Centers the icon in the line in mesh units: LineHeight 20, an image 16 high and Scale 2
        // give 0.5 * (20 - 8) = 6.
        float yOffset = 0.5f * (_owner.LineHeight - sourceRect.height * (1 / _owner.Scale));
        GuiSprite icon = this._factory.Create<GuiSprite>(
          _owner.Name + "/" + chunk.Id,
          _owner
        );
        icon.X = Mathf.RoundToInt((pos.x + 0.1f) * _owner.Scale);
        icon.Y = Mathf.RoundToInt((pos.y + yOffset + 0.15f) * _owner.Scale);
        icon.Alpha = _owner.Alpha;
        icon.ZDepth = _owner.ZDepth;
        
        icon.TextureAtlas = image;

        // Fits the icon to the font height and keeps its aspect: a 32x16 image at FontSize 24
        // becomes 48 by 24.
        icon.Width = (int)(sourceRect.width * (_owner.FontSize / sourceRect.height));
        icon.Height = _owner.FontSize;

        icon.Clickable = false;
        icon.Pickable = false;
        
        icon.Visible = _owner.Visible; // uncool to have text component effecting child node
        
        this._sprites.Add(icon);
        // Advance in mesh units with a 10% gap: 48 pixels at Scale 2 give 26.4. This need not
        // equal the width GetSpecialChunk reported for wrapping.
        return icon.Width * 1.1f * (1 / _owner.Scale);
      }
      Debug.Log("[CHUNK] Unable to create special chunk for " + chunk.Id);
      Debug.Log(StackTraceUtility.ExtractStackTrace());
      return 0.0f;
    }

    public void ClearChunks()
    {
      if (_factory != null) {
        foreach (var sprite in _sprites)
          _factory.Destroy(sprite, false);
        _sprites.Clear();
      }
    }

    #endregion
  }
}
