/*
 * Instant action naming the scene object to show. It reads and writes a required sceneObjectId
 * attribute after the base class's fields; a missing attribute throws on load.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("ShowAction")]
    public class ShowAction : InstantAction
    {
        public string SceneObjectId { get; set; }

        public override string Type
        {
            get
            {
                return "ShowAction";
            }
        }

        public ShowAction()
            : base()
        {

        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            SceneObjectId = node.Attributes["sceneObjectId"].Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", SceneObjectId);
        }
    }
}
