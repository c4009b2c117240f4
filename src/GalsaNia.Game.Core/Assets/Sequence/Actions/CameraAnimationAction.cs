/*
 * Sequence action that carries an optional shot name. Start sets Done at once, so the action
 * finishes as soon as it starts.
 */
using System;
using GalsaNia.Game.Core.Game;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("CameraAnimationAction")]
    public class CameraAnimationAction : DynamicTimeAction
    {
        public string Shot { get; set; }

        public override string Type
        {
            get { return "CameraAnimationAction"; }
        }

        protected override void Start()
        {
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // The shot attribute is optional; when it is absent, Shot keeps its current value,
            // which is null on a new instance.
            if (node.Attributes["shot"] != null)
            {
                Shot = node.Attributes["shot"].Value;
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            // A null or empty shot writes no attribute, so an empty string loads back as null.
            if (!String.IsNullOrEmpty(Shot))
            {
                node.SetAttribute("shot", Shot);
            }
        }

        public CameraAnimationAction()
            : base()
        {

        }
    }
}
