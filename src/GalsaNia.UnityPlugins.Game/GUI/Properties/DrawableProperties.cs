/*
 * Adds drawable state to the container layout sync. Each push or pull first runs the Container
 * version, then copies visibility, pickability, color and Z depth. The target must be a Drawable,
 * because Drawable casts with as and any other type gives null.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public abstract class DrawableProperties : ContainerProperties
    {
        public bool Visible = true;
        public bool Pickable = true;
        public Color Color = Color.white;

        public int ZDepth = 0;

        public Drawable Drawable
        {
            get { return this.Target as Drawable; }
        }

        protected override void OnPush()
        {
            base.OnPush();

            this.Drawable.Visible = this.Visible;
            this.Drawable.Pickable = this.Pickable;
            this.Drawable.Color = this.Color;
            this.Drawable.ZDepth = this.ZDepth;
        }

        protected override void OnPull()
        {
            base.OnPull();

            this.Visible = this.Drawable.Visible;
            this.Pickable = this.Drawable.Pickable;
            this.Color = this.Drawable.Color;
            this.ZDepth = this.Drawable.ZDepth;
        }
    }
}
