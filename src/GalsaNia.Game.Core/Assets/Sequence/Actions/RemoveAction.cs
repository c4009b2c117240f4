/*
 * Instant action naming a scene object to remove, with an IgnoreSfx switch. Both are stored as
 * attributes after the base class's fields.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("RemoveAction")]
    public class RemoveAction : InstantAction
    {
        public string SceneObjectId { get; set; }

        public bool IgnoreSfx { get; set; }

        public override string Type
        {
            get
            {
                return "RemoveAction";
            }
        }

        public RemoveAction()
            : base()
        {

        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // sceneObjectId is required; if the attribute is missing, the .Value read throws.
            SceneObjectId = node.Attributes["sceneObjectId"].Value;

            if (node.Attributes["ignoreSfx"] != null)
            {
                // Boolean.Parse accepts "true" or "false" in any case and throws on other text. An
                // absent attribute leaves IgnoreSfx false on a new instance.
                IgnoreSfx = Boolean.Parse(node.Attributes["ignoreSfx"].Value);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("sceneObjectId", SceneObjectId);

            // Only true is written, so an absent attribute means false when the action is loaded
            // again.
            if (IgnoreSfx)
            {
                node.SetAttribute("ignoreSfx", IgnoreSfx.ToString());
            }
        }
    }
}
