/*
 * Keeps game flags as empty child elements of a flags element inside a wrapped XML element. Each
 * flag method goes through GetFlagsNode, which creates that flags element on first use, so even
 * HasFlag can change the document. Export returns a deep copy.
 */
using GalsaNia.Game.Core.Scripting;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class GlobalState
    {
        private XmlElement dataNode;

        public XmlElement DataNode
        {
            get { return this.dataNode; }
        }

        public GlobalState(XmlElement node)
        {
            this.dataNode = node;
        }

        public void AddFlag(string flag)
        {
            // The flag text is used both as an element name and as an XPath query, so it must be a
            // plain XML name. For example, "door_open" adds <door_open/>.
            if (!HasFlag(flag))
            {
                GetFlagsNode().AppendChild(this.dataNode.OwnerDocument.CreateElement(flag));
            }
        }

        public void RemoveFlag(string flag)
        {
            if (HasFlag(flag))
            {
                XmlElement flags = GetFlagsNode();
                flags.RemoveChild(flags.SelectSingleNode(flag));
            }
        }

        public bool HasFlag(string flag)
        {
            return GetFlagsNode().SelectSingleNode(flag) != null;
        }

        private XmlElement GetFlagsNode()
        {
            XmlElement flags = this.dataNode.SelectSingleNode("flags") as XmlElement;
            if (flags == null)
            {
                flags = this.dataNode.OwnerDocument.CreateElement("flags");

                this.dataNode.AppendChild(flags);
            }
            return flags;
        }

        internal GlobalState Export()
        {
            return new GlobalState((dataNode.CloneNode(true)) as XmlElement);
        }
    }
}
