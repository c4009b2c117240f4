/*
 * Serializable margin values for a Margin element. OnPush writes the four fields into the Margin,
 * and OnPull reads them back. Target must be a Margin, because the Margin property casts it with
 * "as".
 */
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public class MarginProperties : GuiProperties
    {
        public int Left = 0;
        public int Right = 0;
        public int Top = 0;
        public int Bottom = 0;

        /// <summary>
        /// Each setter on Margin calls UpdateProperties. This runs inside the base Push, with
        /// UpdatePropertiesOnChange set to false.
        /// </summary>
        protected override void OnPush()
        {
            Margin.Left = this.Left;
            Margin.Right = this.Right;
            Margin.Top = this.Top;
            Margin.Bottom = this.Bottom;
        }

        protected override void OnPull()
        {
            Left = Margin.Left;
            Right = Margin.Right;
            Top = Margin.Top;
            Bottom = Margin.Bottom;
        }

        /// <summary>
        /// Null when Target is not a Margin.
        /// </summary>
        public Margin Margin { get { return Target as Margin; } }
    }
}
