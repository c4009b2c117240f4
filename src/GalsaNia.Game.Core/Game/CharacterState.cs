/*
 * Adds a default dialog group and per-scene navigation flags to the item state, both stored on the
 * same XML element. The constructor writes dialoggroup = default when missing, so
 * DefaultDialogGroup can index the attribute directly.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game {
    public class CharacterState : ItemState {
        public CharacterState(XmlElement node, GameState parent) : base(node, parent) {
            if (!dataNode.HasAttribute("dialoggroup")) {
                dataNode.SetAttribute("dialoggroup", "default");
            }
        }

        public string DefaultDialogGroup {
            get {
                return dataNode.Attributes["dialoggroup"].Value;
            }
            set {
                dataNode.Attributes["dialoggroup"].Value = value;
            }
        }

        /// <summary>
        /// Flags per scene id, written through to attributes of a navigationFlags child element
        /// named by the scene id.
        /// </summary>
        Dictionary<string, int> _navigationFlags = new Dictionary<string, int>();
        public void SetNavigationFlags(string sceneId, int flags) {
            XmlElement navigationNode = dataNode.SelectSingleNode("navigationFlags") as XmlElement;
            if (navigationNode == null) {
                navigationNode = dataNode.OwnerDocument.CreateElement("navigationFlags");
                dataNode.AppendChild(navigationNode);
            }
            navigationNode.SetAttribute(sceneId,flags.ToString());
            if (_navigationFlags.ContainsKey(sceneId)) {
                _navigationFlags[sceneId] = flags;
            } else {
                _navigationFlags.Add(sceneId, flags);
            }
        }

        /// <summary>
        /// A scene with no stored flags is cached as 1 but not written to XML, so it stays absent
        /// from the saved state until SetNavigationFlags is called.
        /// </summary>
        public int GetNavigationFlags(string sceneId) {
            if (!_navigationFlags.ContainsKey(sceneId)) {
                XmlElement navigationNode = dataNode.SelectSingleNode("navigationFlags") as XmlElement;
                if (navigationNode != null && navigationNode.HasAttribute(sceneId)) {
                    _navigationFlags.Add(sceneId, int.Parse(navigationNode.GetAttribute(sceneId)));
                } else {
                    _navigationFlags.Add(sceneId, 1);
                }
            }
            return _navigationFlags[sceneId];
        }
    }
}
