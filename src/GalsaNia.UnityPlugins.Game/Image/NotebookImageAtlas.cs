/*
 * Composites named atlas entries into a target texture: Combine wraps the texture in a
 * DummyTexture with a cleared pixel buffer, alpha-blends each entry's pixels into that buffer at
 * its trimmed position, and writes the buffer back to the texture once at the end.
 */
namespace GalsaNia.UnityPlugins.Game.Image
{
    using UnityEngine;

    public class NotebookImageAtlas : ImageAtlas
    {
        public NotebookImageAtlas(Texture2D atlas, byte[] metaData) : base(atlas, metaData)
        {
        }

        public void Combine(Texture2D img, params string[] names)
        {
            DummyTexture dt = new DummyTexture(img, true);

            Entry entry;

            foreach (var item in GetEntries(names))
            {
                entry = item;
                dt.DrawAlpha(getData(entry), entry);
            }

            dt.Apply();
        }

        public class DummyTexture
        {
            Texture2D _tex = null;
            int _width = 0;
            int _height = 0;
            Color32[] _pixels = null;

            public DummyTexture(Texture2D tex, bool clear = false)
            {
                _tex = tex;
                _width = tex.width;
                _height = tex.height;
                if (clear)
                    Clear();
                else
                    _pixels = tex.GetPixels32();
            }

            public void Clear()
            {
                _pixels = new Color32[_width * _height];
            }

            public void Apply()
            {
                _tex.SetPixels32(_pixels);
                _tex.Apply();
            }

            internal void DrawAlpha(Color[] data, Entry entry)
            {
                int startX = entry.trimmedLeft;
                // Unity pixel rows run bottom-up while trimmedTop counts from the top, so the rect
                // is flipped: a texture 512 high, an entry 64 high and trimmedTop 10 give startY
                // 438.
                int startY = _height - (int)entry.sourceRect.height - (int)entry.trimmedTop;

                int w = (int)entry.sourceRect.width;
                int h = (int)entry.sourceRect.height;

                int index = 0;
                int pixelIndex = 0;
                Color pc, c;

                for (int y = 0; y < h; y++)
                {
                    pixelIndex = startX + startY * _width + y * _width;
                    for (int x = 0; x < w; x++)
                    {
                        c = data[index++];

                        // Fully transparent source pixels leave the buffer untouched; only the
                        // index advances.
                        if (c.a == 0)
                        {
                            pixelIndex++;
                            continue;
                        }

                        pc = _pixels[pixelIndex];
                        // Over-blend weighted by source alpha, applied to every channel including
                        // alpha; with c.a 0.25, 75% of the existing pixel is kept.
                        _pixels[pixelIndex++] = (pc * (1 - c.a) + c * c.a);
                    }
                }
            }
        }
    }
}
