/*
 * An instant sequence action that records an emotion name and the character reference it applies
 * to, carried as plain strings through the node's emotion and characterref attributes.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("EmotionAction")]
    public class EmotionAction : InstantAction
    {
        public override string Type
        {
            get { return "EmotionAction"; }
        }
        public EmotionAction()
        {
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Both attributes are optional; a missing one leaves its property at its current
            // value, which is null on a new action.
            if (node.Attributes["emotion"] != null)
            {
                Emotion = node.Attributes["emotion"].Value;
            }

            if (node.Attributes["characterref"] != null)
            {
                Character = node.Attributes["characterref"].Value;
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("emotion", Emotion);
            node.SetAttribute("characterref", Character);
        }

        public string Character { get; set; }

        public string Emotion { get; set; }
    }
}
