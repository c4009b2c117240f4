/*
 * Names a sub object of a scene object and whether it is turned on, as an instant sequence action
 * stored as XML attributes.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Enables or disables a sub object of a scene object.
    /// </summary>
    [ActionType("SubObjectAction")]
    public class SubObjectAction : InstantAction
    {
        public string SceneObjectId { get; set; }

        public string SubObjectId { get; set; }

        public bool Enable { get; set; }

        public override string Type
        {
            get { return "SubObjectAction"; }
        }

        public SubObjectAction()
            : base()
        {
            Enable = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // sceneObjectId and subObjectId are required: a missing one gives a null attribute,
            // and reading its Value throws NullReferenceException.
            SceneObjectId = node.Attributes["sceneObjectId"].Value;
            SubObjectId = node.Attributes["subObjectId"].Value;
            if (node.Attributes["enable"] != null)
                Enable = Boolean.Parse(node.Attributes["enable"].Value);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("subObjectId", SubObjectId);
            // enable is always written, as "True" or "False", unlike the optional read above,
            // which defaults to true.
            node.SetAttribute("enable", Enable.ToString());
        }
    }
}
