using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Represents the state of an achievement.
    /// </summary>
    public class AchievementState
    {
        /// <summary>
        /// XML node
        /// </summary>
        private XmlElement node;


        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="node">XML node</param>
        public AchievementState(XmlElement node)
        {
            // This object keeps no copy of its own; every read and change goes straight to the XML
            // node.
            this.node = node;
        }

        /// <summary>
        /// ID of the achievement asset.
        /// </summary>
        public string Id
        {
            get
            {
                return node.GetAttribute("id");
            }
        }

        /// <summary>
        /// If true, you cannot gain the achievement anymore.
        /// </summary>
        public bool Disabled
        {
            get
            {
                // Only the presence of the attribute counts, not its value.
                return node.HasAttribute("disabled");
            }
        }


        /// <summary>
        /// Counts up this achievement by one. Does not gain the achievemement
        /// at all, only counts up.
        /// </summary>
        public void Increment()
        {
            int count = 0;
            if (node.HasAttribute("count"))
            {
                // The count is stored as decimal text and a missing count means 0, so the first
                // call writes "1". Non-numeric text throws FormatException.
                count = int.Parse(node.GetAttribute("count"));
            }
            count++;
            node.SetAttribute("count", count.ToString());
        }

        /// <summary>
        /// Disables this achievement (sets &lt;code&gt;disabled attribute&lt;/code&gt; to "true").
        /// Does not gain the achievement at all, only disables it.
        /// </summary>
        public void Disable()
        {
            // Disabled tests only for the attribute, so the "True" written here is just a marker.
            node.SetAttribute("disabled", true.ToString());
        }

        
        /// <summary>
        /// Returns the count of this achievement.
        /// </summary>
        /// <returns>The count of this achievement.</returns>
        public int GetCount()
        {
            if (node.HasAttribute("count"))
            {
                return int.Parse(node.GetAttribute("count"));
            }
            return 0;
        }

        /// <summary>
        /// Adds a flag to this node if it does not exist.
        /// </summary>
        /// <param name="flag">Flag to add.</param>
        public void AddFlag(string flag)
        {
            // if it does not exist, add a subnode
            if (node.SelectSingleNode(flag) == null)
            {
                // The flag is used both as an XPath expression and as an element name, so it must
                // be a valid XML name; repeated flags are added once.
                node.AppendChild(node.OwnerDocument.CreateElement(flag));
            }
        }

        /// <summary>
        /// Gets all flags found in this node.
        /// </summary>
        /// <returns>Set of all flags.</returns>
        public HashSet<string> GetFlags()
        {
            HashSet<string> result = new HashSet<string>();
            // The loop casts each child to XmlElement, so the node must hold only element
            // children; a text or comment child throws InvalidCastException.
            foreach (XmlElement e in node.ChildNodes)
            {
                result.Add(e.Name);
            }
            return result;
        }
    }
}
