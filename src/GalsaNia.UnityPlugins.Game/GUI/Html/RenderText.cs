/*
 * Text render element that word-wraps its string to MaxWidth and measures the resulting block.
 * Setting Text or MaxWidth to a different value marks the element dirty. Reading Text calls
 * _Rebuild first when it is dirty, so the returned string includes the inserted line breaks.
 */
using DrateVik.TextBox;
using System.Text;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class RenderText : RenderElement
    {
        CCFont _font;
        string _text;
        string _textBuild;

        public float MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                _dirty |= !(_maxWidth == value);
                _maxWidth = value;
            }
        }
        float _maxWidth = 1;

        public CCFont Font
        {
            get
            {
                return _font;
            }
        }

        public string Text
        {
            get
            {
                if (_dirty)
                    _Rebuild();

                return _textBuild;
            }
            set
            {
                _dirty |= _text != value;
                _text = value;
            }
        }

        public RenderText(string id, Material material, CCFont font)
            : base(id, material)
        {
            _font = font;
        }

        protected override void Rebuild()
        {
            // Wrapping rewrites spaces to '\n' in this copy, so _textBuild gets the breaks and
            // _text keeps the original string.
            StringBuilder builder = new StringBuilder(_text);

            float startX = _renderRect.xMin;
            float startY = _renderRect.yMin;

            float maxX = 0;
            float maxY = 0;

            Vector2 pos = new Vector2(startX, startY);

            int polyIndex = 0;

            float lastPolyX = 0;

            // Gather _rect
            for (int i = 0; i < _text.Length; i++)
            {
                char ch = builder[i];

                // Characters below ' ' other than '\n', such as tabs, match no branch and add no
                // width.
                if (ch > ' ')
                {
                    CCFont.Char chr = _font[ch];

                    // Within a line each character moves the pen by its advance, kerned against
                    // the next character when the font supports it; the last character adds its
                    // glyph width instead.
                    if (i + 1 < builder.Length)
                    {
                        if (_font.supportsKerning)
                        {
                            pos.x += chr.AdvanceWithKerning((char)builder[i + 1]) * Scale;
                        }
                        else
                        {
                            pos.x += chr.advance * Scale;
                        }
                    }
                    else
                    {
                        pos.x += chr.width * Scale;
                    }

                    // On overflow, the most recent space becomes a line break and the pen moves to
                    // the new line, keeping the width written since that space. Example: MaxWidth
                    // 100, space recorded at x 40, pen at 110, so the new pen x is startX + 70.
                    // When no space precedes it (polyIndex 0), the line overflows without
                    // wrapping.
                    if (pos.x > _renderRect.xMin + MaxWidth)
                    {
                        if (polyIndex > 0)
                        {
                            builder[polyIndex] = '\n';
                            pos.x = startX + (pos.x - lastPolyX);
                            pos.y += _font.baseline * Scale;
                        }
                    }
                }
                else if (ch == ' ')
                {
                    lastPolyX = pos.x;
                    polyIndex = i;

                    maxX = Mathf.Max(maxX, (pos.x - startX));
                    pos.x += _font.spaceAdvance * Scale;
                }
                else if (ch == '\n')
                {
                    pos.y += _font.baseline * Scale;
                    maxX = Mathf.Max(maxX, (pos.x - startX));
                    pos.x = startX;
                }
            }

            maxX = Mathf.Max(maxX, (pos.x - startX));
            // The height reaches one baseline below the top of the last line, so a single line is
            // one baseline tall.
            maxY = Mathf.Max(maxY, (pos.y + _font.baseline * Scale) - startY);

            _renderRect = new Rect(startX, startY, maxX, maxY);

            _textBuild = builder.ToString();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", Text, Position, RenderRect);
        }
    }
}
