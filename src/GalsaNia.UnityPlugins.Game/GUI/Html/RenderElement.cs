/*
 * Base for elements of the HTML gui that render with a material into a rectangle. Position and
 * Scale mark the element dirty only when their values actually change. Reading RenderRect runs the
 * subclass's Rebuild at most once per change before returning the rectangle.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal abstract class RenderElement
    {
        string _id;
        Material _material;

        protected Rect _renderRect;
        /// <summary>
        /// Starts true, so the first read of RenderRect always rebuilds.
        /// </summary>
        protected bool _dirty = true;

        public string Id
        {
            get
            {
                return _id;
            }
        }

        public Material Material
        {
            get
            {
                return _material;
            }
        }

        public Vector2 Position
        {
            get
            {
                // Reads the stored rectangle without rebuilding it.
                return new Vector2(_renderRect.x, _renderRect.y);
            }
            set
            {
                _dirty |= _renderRect.x != value.x || _renderRect.y != value.y;
                _renderRect.x = value.x;
                _renderRect.y = value.y;
            }
        }

        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _dirty |= _scale != value;
                _scale = value;
            }
        }
        float _scale = 1;

        public Rect RenderRect
        {
            get
            {
                if (_dirty)
                    _Rebuild();

                return _renderRect;
            }
        }

        protected RenderElement(string id, Material material)
        {
            _id = id;
            _material = material;
        }

        protected void _Rebuild()
        {
            Rebuild();
            // Cleared only after Rebuild returns, so if Rebuild throws, the next read of
            // RenderRect tries again.
            _dirty = false;
        }

        protected abstract void Rebuild();
    }
}
