/*
 * A Label that embeds atlas images in its text by acting as its glyph mesh's special-chunk
 * provider. GetSpecialChunk maps a chunk id to an atlas entry name and reserves that image's width
 * in label units. CreateSpecialChunk then builds a GuiSprite through the factory at the chunk's
 * position and remembers it. The remembered sprites follow the label's ZDepth and are removed by
 * ClearChunks or Destroy. Images only appear when both Factory and ImageAtlas are set and the id
 * is in the atlas.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using DrateVik.TextBox;

using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;


namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class ImageLabel: Label, GlyphMesh.ISpecialChunkProvider
    {
        /// <summary>
        /// Sprites created for the current text's image chunks, owned by this label until
        /// ClearChunks or Destroy.
        /// </summary>
        List<GuiSprite>             _sprites            = new List<GuiSprite>();
        GuiElementFactory           _factory            = null;
        ImageAtlas                  _imageAtlas         = null;

        public ImageLabel(string name)
            :base(name)
        {
            // Lets the inherited glyph mesh call back into GetSpecialChunk and CreateSpecialChunk
            // while it lays out text.
            _glyphMesh.SpecialChunkProvider = this;
        }

        public GuiElementFactory Factory {
            get { return _factory; }
            set { if(_factory != value) {
                    _factory = value;
                }
            }
        }

        public ImageAtlas ImageAtlas {
            get { return _imageAtlas; }
            set { if(_imageAtlas != value) {
                    _imageAtlas = value;
                }
            }
        }

        #region GlyphMesh.ISpecialChunkProvider implementation

        public GlyphMesh.SpecialChunk GetSpecialChunk(string id) {
            GlyphMesh.SpecialChunk ret = new GlyphMesh.SpecialChunk();
            ImageAtlas.Entry entry = _imageAtlas != null ? _imageAtlas.GetEntry(id) : new ImageAtlas.Entry();
            // A default Entry means there is no atlas or the id was not found. The id is then
            // passed through unchanged and the width stays at its default.
            if(!entry.Equals(new ImageAtlas.Entry())) {
                ret.Id = entry.name; // convert to name
                // Width in label units: a 24-pixel-wide image at Scale 2 reserves 12.
                ret.Width = entry.sourceRect.width * (1.0f / Scale);
            }
            else
                ret.Id = id;    // asume scaling for us to do

            return ret;
        }
        
        public float CreateSpecialChunk(Vector2 pos, GlyphMesh.SpecialChunk chunk) {
            if(_factory != null && _imageAtlas != null && _imageAtlas.GetIndex(chunk.Id) >= 0) {
                Rect sourceRect = _imageAtlas.GetSourceRect(chunk.Id);
                // Centres the image vertically in the line. For LineHeight 20, Scale 2 and height
                // 16, this gives 0.5*(20-8) = 6, so pos.y 10 puts the sprite at Y = round(16*2) =
                // 32 pixels.
                float offY = 0.5f * (LineHeight - sourceRect.height * (1.0f / Scale));
                GuiSprite sprite                    = _factory.Create<GuiSprite>(Name+"/"+chunk.Id, this);
                sprite.X                            = Mathf.RoundToInt(pos.x*Scale);
                sprite.Y                            = Mathf.RoundToInt((pos.y+offY)*Scale);
                sprite.HAnchor                      = Container.HorizontalAlignment.Center;
                sprite.VAnchor                      = Container.VerticalAlignment.Center;
                sprite.VOrigin                      = Container.VerticalAlignment.Center;
                sprite.HOrigin                      = Container.HorizontalAlignment.Center;
                sprite.ZDepth                       = ZDepth;
                sprite.TextureAtlas                 = _imageAtlas.Atlas;
                sprite.SourceRegion                 = sourceRect;
                sprite.Width                        = (int)sourceRect.width;
                sprite.Height                       = (int)sourceRect.height;

                // Kept so ZDepth changes, ClearChunks and Destroy can reach the sprite later.
                _sprites.Add(sprite);

                // Advance handed back to the layout; 0 below means no sprite was made.
                return (sourceRect.width * (1.0f / Scale));
            }

            return 0.0f;
        }

        public void ClearChunks () {
            if(_factory != null) {
                foreach(GuiSprite sprite in _sprites) {
                    // Sprites are returned through the factory; the list is emptied either way.
                    _factory.Destroy(sprite, false);
                }
            }
            _sprites.Clear();
        }

        #endregion        

        public override int ZDepth {
            set {
                base.ZDepth = value;

                // Keeps embedded images on the same layer as the label text.
                foreach(GuiSprite sprite in _sprites)
                    sprite.ZDepth = value;
            }
        }

        public override void Destroy (ResourceManager resources) {
            foreach(GuiSprite sprite in _sprites) {
                // Sprites are destroyed before the base label.
                sprite.Destroy(resources);
            }
            
            base.Destroy(resources);
        }
    }
}
