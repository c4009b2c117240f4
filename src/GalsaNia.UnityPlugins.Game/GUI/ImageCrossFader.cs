/*
 * Cross-fades a sprite to a new texture. Each ChangeImage call adds a child sprite that copies
 * this sprite's layout and fades in over Duration seconds. When its fade completes, the texture is
 * copied onto this sprite and the child is detached. Update drives all pending easers and drops
 * those that finish.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Util;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using System.Collections.Generic;


namespace GalsaNia.UnityPlugins.Game.GUI
{
    class ImageCrossFader : GuiSprite
    {
        private List<ContinuesEaser> _alphaFader = new List<ContinuesEaser>();
        /// <summary>
        /// Read when ChangeImage starts a fade, so changing it affects only later fades.
        /// </summary>
        private float _duration = 6.0f;

        public ImageCrossFader(string name)
            : base(name)
        {
        }

        public void ChangeImage(Texture texture)
        {
            GuiSprite image = new GuiSprite(string.Format("{0}_{1}", Name, _alphaFader.Count));
            image.X = this.X;
            image.Y = this.Y;
            image.Width = this.Width;
            image.Height = this.Height;
            image.HAnchor = this.HAnchor;
            image.HOrigin = this.HOrigin;
            image.VAnchor = this.VAnchor;
            image.VOrigin = this.VOrigin;
            // Each pending fade sits one depth lower than the last: with ZDepth 10, the first
            // overlay gets 9, and a second started before the first ends gets 8.
            image.ZDepth = this.ZDepth - _alphaFader.Count - 1;
            image.Visible = this.Visible;
            image.Pickable = this.Pickable;
            image.Saturation = this.Saturation;
            image.Parent = this;
            image.TextureAtlas = texture;            

            ContinuesEaser easer = new ContinuesEaser(delegate(ContinuesEaser easer1)
            {
                if (image == null)
                    return;

                if (easer1.Current != 1)
                {
                    // Alpha follows the easer from 0 toward 1, scaled by this sprite's own alpha.
                    image.Color = ColorUtil.ChangeAlpha(image.Color, easer1.Current * Color.a);
                }
                else
                {
                    // At exactly 1 the new texture becomes this sprite's own and the overlay is
                    // released; later callbacks return early because image is null.
                    this.TextureAtlas = image.TextureAtlas;
                    this.SourceRegion = image.SourceRegion;
                    image.Parent = null;
                    image = null;
                }
            });
            easer.Ease(0.0f, 1.0f, _duration);
            _alphaFader.Add(easer);
        }

        public float Duration
        {
            get { return this._duration; }
            set { this._duration = value; }
        }

        public override void Update(float deltaTime)
        {
            for (int i = 0; i < _alphaFader.Count; i++)
            {
                if (!_alphaFader[i].Update(deltaTime))
                    _alphaFader.Remove(_alphaFader[i]);
            }

            base.Update(deltaTime);
        }
    }
}
