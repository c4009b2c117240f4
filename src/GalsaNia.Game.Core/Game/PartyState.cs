using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Represents the current party of the player.
    /// </summary>
    public class PartyState
    {

        /// <summary>
        /// XML node
        /// </summary>
        private XmlElement dataNode;


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="node"></param>
        public PartyState(XmlElement node)
        {
            // Party membership lives only in this XML node; every change edits the node at once.
            this.dataNode = node;
        }


        /// <summary>
        /// Returns the member node of the specified character, otherwise null.
        /// </summary>
        private XmlElement FindMember(string characterid)
        {
            foreach (XmlNode member in dataNode.SelectNodes("member"))
            {
                XmlElement element = member as XmlElement;
                // A null id is compared as empty text, which GetAttribute also returns for a
                // missing attribute, so null matches a member without characterid. The first match
                // in document order wins.
                if (element != null && element.GetAttribute("characterid") == (characterid ?? ""))
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true, if the character is a party member.
        /// </summary>
        /// <param name="characterid">id of a character asset</param>
        /// <returns>true, if the character is a party member.</returns>
        internal bool Contains(string characterid)
        {
            XmlNode node = FindMember(characterid);
            return (node != null);

        }

        /// <summary>
        /// Adds the party member to the current party by adding a node.
        /// </summary>
        /// <param name="characterid">id of a character asset</param>
        /// <param name="hidden">if true, the character is not visible in the status screen</param>
        public void AddCharacter(string characterid, bool hidden = false)
        {
            XmlElement existing_node = FindMember(characterid);
            // Adding an existing member changes nothing, including its hidden flag.
            if (existing_node == null)
            {
                XmlElement node = dataNode.OwnerDocument.CreateElement("member");
                node.SetAttribute("characterid", characterid);
                if (hidden)
                {
                    // The attribute is written only when hidden is true, because IsHiddenCharacter
                    // checks presence, not value.
                    node.SetAttribute("hidden", hidden.ToString());
                }
                dataNode.AppendChild(node);
            }
            
        }

        /// <summary>
        /// Removes the party member of the current party by removing a node.
        /// </summary>
        /// <param name="characterid">id of a character asset</param>
        public void RemoveCharacter(string characterid)
        {
            XmlElement node = FindMember(characterid);
            if (node == null)
            {
                // Removing a character that is not a member is a no-op.
                return;
            }
            dataNode.RemoveChild(node);
        }

        /// <summary>
        /// Returns a list of all character ids in the current party.
        /// </summary>
        /// <returns>List of all character ids in the current party.</returns>
        public List<string> GetCharacterIds()
        {  // write character_ids into list
            List<string> character_ids = new List<string>();
            // Ids are returned in document order; members without a characterid attribute are left
            // out.
            XmlNodeList nodes = dataNode.SelectNodes("member/@characterid");
            
            foreach (XmlNode node in nodes)
            {
                character_ids.Add(node.Value);
            }

            return character_ids;
        }

        /// <summary>
        /// Returns true, if the character is specied as hidden.
        /// </summary>
        public bool IsHiddenCharacter(string characterid)
        {
            XmlElement node = FindMember(characterid);
            if (node == null)
            {
                return false;
            }
            // Presence alone marks a hidden member, whatever the attribute's value.
            return node.HasAttribute("hidden");
        }

        /// <summary>
        /// Returns PartyState as string.
        /// </summary>
        /// <returns>"PartyState"</returns>
        public override string ToString()
        {
            return "PartyState";
        }
    }
}
