/*
 * Mirrors the layout of a GUI Container through public fields. OnPush copies position, size,
 * origin and anchor alignments from the fields to the target, and OnPull copies them back.
 * Container casts Target with as, so a Target that is not a Container yields null and both methods
 * then throw.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public class ContainerProperties : GuiProperties
    {
        /// <summary>
        /// These defaults describe a 100 by 100 box at X 0, Y 0 until a pull or an edit replaces
        /// them.
        /// </summary>
        public int X = 0;
        public int Y = 0;
        public int Width = 100;
        public int Height = 100;

        public Container.VerticalAlignment VerticalOrigin;
        public Container.HorizontalAlignment HorizontalOrigin;
        public Container.VerticalAlignment VerticalAnchor;
        public Container.HorizontalAlignment HorizontalAnchor;

        public Container Container
        {
            get { return this.Target as Container; }
        }

        protected override void OnPush()
        {
            this.Container.X = this.X;
            this.Container.Y = this.Y;
            this.Container.Width = this.Width;
            this.Container.Height = this.Height;

            this.Container.VOrigin = this.VerticalOrigin;
            this.Container.HOrigin = this.HorizontalOrigin;
            this.Container.VAnchor = this.VerticalAnchor;
            this.Container.HAnchor = this.HorizontalAnchor;
        }

        /// <summary>
        /// Reads back the same eight values that OnPush writes.
        /// </summary>
        protected override void OnPull()
        {
            this.X = this.Container.X;
            this.Y = this.Container.Y;
            this.Width = this.Container.Width;
            this.Height = this.Container.Height;

            this.VerticalAnchor = this.Container.VAnchor;
            this.HorizontalAnchor = this.Container.HAnchor;

            this.VerticalOrigin = this.Container.VOrigin;
            this.HorizontalOrigin = this.Container.HOrigin;
        }
    }
}
