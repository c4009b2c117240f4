/*
 * Image render element whose size is taken from its texture.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class RenderImage : RenderElement
    {
        Texture _image;

        public Texture Texture
        {
            get
            {
                return _image;
            }
        }

        Vector2 _canves = Vector2.zero;

        public RenderImage(string id, Material material, Texture image, Vector2 canves)
            : base(id, material)
        {
            _image = image;
            _canves = canves;
        }

        /// <summary>
        /// Width and height are the texture's pixel size divided by the canvas vector; for example,
        /// a 256 px wide texture with canves.x of 512 gives a width of 0.5.
        /// </summary>
        protected override void Rebuild()
        {
            _renderRect.width = _image.width / _canves.x;
            _renderRect.height = _image.height / _canves.y;
        }
    }
}
