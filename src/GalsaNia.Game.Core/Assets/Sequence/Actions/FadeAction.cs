/*
 * Fixed-time sequence action holding a target color and a time. Start sets Done at once. The color
 * is stored as its packed RGBA value in decimal text, and the time uses the invariant culture.
 */
using System;
using System.Xml;
using System.Globalization;
using Pixelpracht.Drawing;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("FadeAction")]
    public class FadeAction : FixedTimeAction
    {
        private Color _targetColor;

        public Color TargetColor
        {
            get { return _targetColor; }
            set { _targetColor = value; }
        }

        public float Time { get; set; }

        public override string Type
        {
            get
            {
                return "FadeAction";
            }
        }

        public FadeAction()
            : base()
        {

        }

        protected override void Start()
        {
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["color"] != null)
            {
                // uint.Parse uses the current culture and accepts a non-negative decimal integer,
                // which matches what ToXml writes. When color or time is missing, the earlier
                // value is kept.
                _targetColor.RGBA = uint.Parse(node.Attributes["color"].Value);
            }

            if (node.Attributes["time"] != null)
            {
                Time = float.Parse(node.Attributes["time"].Value, CultureInfo.InvariantCulture);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("color", TargetColor.RGBA.ToString());
            node.SetAttribute("time", Time.ToString(CultureInfo.InvariantCulture));
        }
    }
}
