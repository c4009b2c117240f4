/*
 * Sequence action that holds a scene object id, an attachment id and a transition duration. After
 * the base class handles its own fields, these are read and written through the sceneObjectId,
 * attachmentId and duration attributes.
 */
using System;
using System.Xml;
using System.Globalization;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("AttachTweenAction")]
    public class AttachTweenAction : DynamicTimeAction
    {
        public string SceneObjectId { get; set; }

        public string AttachmentId { get; set; }

        public float TransitionDuration { get; set; }

        public override string Type
        {
            get
            {
                return "AttachTweenAction";
            }
        }

        public AttachTweenAction()
            : base()
        {
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            SceneObjectId = node.Attributes["sceneObjectId"].Value;
            AttachmentId = node.Attributes["attachmentId"].Value;
            // Parsed with the invariant culture, as ToXml writes it, so "0.5" reads the same on
            // every locale. A missing attribute here, or in either of the two lines above, throws.
            TransitionDuration = Single.Parse(node.Attributes["duration"].Value, CultureInfo.InvariantCulture);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("attachmentId", AttachmentId);
            node.SetAttribute("duration", TransitionDuration.ToString(CultureInfo.InvariantCulture));
        }
    }
}
