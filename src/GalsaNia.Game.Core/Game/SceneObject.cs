/*
 * Wraps an XML element to read and write an object's location and item references directly on its
 * attributes. The constructor adds either attribute as empty when missing, so later access finds
 * both.
 */
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class SceneObject
    {
        private XmlElement itemnode;

        public string LocationId
        {
            get { return itemnode.Attributes["locationref"].Value; }
            set { itemnode.Attributes["locationref"].Value = value; }
        }

        public string ItemId
        {
            get { return itemnode.Attributes["itemref"].Value; }
            set { itemnode.Attributes["itemref"].Value = value; }
        }

        public SceneObject(XmlNode node)
        {
            itemnode = node as XmlElement;

            if(itemnode.Attributes["locationref"] == null)
                itemnode.SetAttribute("locationref", "");

            if(itemnode.Attributes["itemref"] == null)
                itemnode.SetAttribute("itemref", "");
        }
    }
}
