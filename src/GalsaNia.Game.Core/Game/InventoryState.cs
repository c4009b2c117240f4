/*
 * Keeps a list of item ids for each character inside a given XML element, reading and writing that
 * element directly so changes land in its owning document. Character elements are direct children
 * with a characterid attribute, and items are direct children of those with an itemid attribute.
 * Contains, AddItem and RemoveItem all locate elements through FindChild. AddItem creates any
 * missing character or item element, so repeated adds leave one entry. RemoveItem leaves the
 * character element in place even when it becomes empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class InventoryState
    {
        /// <summary>
        /// The element is kept as given rather than copied, so every read and write goes straight
        /// to its document.
        /// </summary>
        private XmlElement dataNode;

        public InventoryState(XmlElement node)
        {
            this.dataNode = node;
        }

        /// <summary>
        /// Scans only direct children, not deeper descendants. It returns the first element with
        /// this tag name whose attribute equals value exactly, or null if there is none. Text and
        /// comment nodes fail the cast and are skipped.
        /// </summary>
        private static XmlElement FindChild(XmlNode parent, string name, string attribute, string value)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null && element.Name == name
                    && element.HasAttribute(attribute) && element.GetAttribute(attribute) == value)
                {
                    return element;
                }
            }

            return null;
        }

        internal bool Contains(string itemid, string characterid)
        {
            var charNode = FindChild(this.dataNode, "character", "characterid", characterid);

            // An unknown character simply has no items, so this returns false without an error.
            if (charNode == null)
                return false;

            var itemNode = FindChild(charNode, "item", "itemid", itemid);
            return (itemNode != null);
        }

        public void AddItem(string itemid, string characterid)
        {
            var charNode = FindChild(this.dataNode, "character", "characterid", characterid);
            if (charNode == null)
            {
                // New elements are created through OwnerDocument because a node must belong to the
                // parent's document before AppendChild accepts it.
                charNode = this.dataNode.OwnerDocument.CreateElement("character");
                charNode.SetAttribute("characterid", characterid);
                this.dataNode.AppendChild(charNode);
            }

            var itemNode = FindChild(charNode, "item", "itemid", itemid);
            // An item that is already present is left alone, so adding the same id twice still
            // yields one item element.
            if (itemNode == null)
            {
                itemNode = charNode.OwnerDocument.CreateElement("item");
                itemNode.SetAttribute("itemid", itemid);
                charNode.AppendChild(itemNode);
            }
        }

        public void RemoveItem(string itemid, string characterid)
        {
            var charNode = FindChild(this.dataNode, "character", "characterid", characterid);
            if (charNode == null)
            {
                return;
            }

            var itemNode = FindChild(charNode, "item", "itemid", itemid);
            // Removing an item the character does not hold does nothing.
            if (itemNode != null)
            {
                charNode.RemoveChild(itemNode);
            }
        }

        /// <summary>
        /// Returns a new list, which is empty for an unknown character. Item elements without an
        /// itemid attribute are skipped.
        /// </summary>
        public List<string> GetItemIds(string characterid)
        {
            List<string> items = new List<string>();

            foreach (XmlNode charChild in this.dataNode.ChildNodes)
            {
                XmlElement charNode = charChild as XmlElement;
                // Unlike FindChild, this loop does not stop at the first match, so items from
                // every matching character element are collected.
                if (charNode == null || charNode.Name != "character"
                    || !charNode.HasAttribute("characterid") || charNode.GetAttribute("characterid") != characterid)
                    continue;

                foreach (XmlNode itemChild in charNode.ChildNodes)
                {
                    XmlElement itemNode = itemChild as XmlElement;
                    if (itemNode != null && itemNode.Name == "item" && itemNode.HasAttribute("itemid"))
                    {
                        items.Add(itemNode.GetAttribute("itemid"));
                    }
                }
            }

            return items;
        }

        public override string ToString()
        {
            return "InventoryState";
        }
    }
}
