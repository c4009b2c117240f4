/*
 * Keeps an unrecognized sequence action intact: loading clones its XML, Type reports the clone's
 * "type" attribute, Start finishes at once, and saving swaps the written element for the clone.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    public class UnknownAction : SeqAction
    {
        private XmlNode copy;

        public override string Type
        {
            get { return (copy != null && copy.Attributes["type"] != null ? copy.Attributes["type"].Value : "UnknownAction"); }
        }

        protected override void Start()
        {
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            copy = node.Clone();
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            // This discards whatever the base wrote, and node must already have a parent for the
            // swap.
            node.ParentNode.ReplaceChild(node.OwnerDocument.ImportNode(copy, true), node);
        }
    }
}
