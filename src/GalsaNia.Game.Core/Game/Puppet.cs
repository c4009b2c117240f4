/*
 * Wraps an XML element to read and write a puppet's location and character references directly on
 * the element's attributes. The constructor adds either attribute as empty when missing, so the
 * getters and setters always find both.
 */
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class Puppet
    {
        private XmlElement puppetnode;

        public string LocationId
        {
            get { return puppetnode.Attributes["locationref"].Value; }
            set { puppetnode.Attributes["locationref"].Value = value; }
        }

        public string CharacterId
        {
            get { return puppetnode.Attributes["characterref"].Value; }
            set { puppetnode.Attributes["characterref"].Value = value; }
        }

        public Puppet(XmlNode node)
        {
            puppetnode = node as XmlElement;

            if(puppetnode.Attributes["locationref"] == null)
                puppetnode.SetAttribute("locationref", "");

            if(puppetnode.Attributes["characterref"] == null)
                puppetnode.SetAttribute("characterref", "");
        }
    }
}
