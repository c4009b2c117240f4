/*
 * Wraps one item's mutable game state around an XML element, so everything set here lives in the
 * document holding that element. Plain values are attributes of the element; per-character data
 * goes into a child element named after the character id, and interaction sequences and mouseover
 * texts are interaction and interactmouseover children found by XPath. Lookups go from the current
 * character's entry, as the parent GameState reports it, to the general entry, and with a held
 * item they first test conditions against that item's logic state. A few values are cached in
 * fields and written through to XML on every set.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game {
    /// <summary>
    /// This is the base class for GameState.ObjectStates which represents the current
    /// modifyable game state.
    /// This class does not represent any states which are modified by the StateMachine.
    /// </summary>
    public class ItemState {
        protected GameState gameState;
        protected XmlElement dataNode;

        /// <summary>
        /// Bitmask mirrored into the interactionflags attribute by UpdateInteractionFlag.
        /// </summary>
        private int interactionFlags;

        public string VisualisationId {
            get {
                return dataNode.Attributes["visualisation"].Value;
            }
            set {
                dataNode.Attributes["visualisation"].Value = value;
            }
        }

        public int InteractionFlags {
            get {
                return interactionFlags;
            }
            set {
                interactionFlags = value;
                UpdateInteractionFlag();
            }
        }

        private string _interactionMode;
        /// <summary>
        /// The current character's override wins over the item's own mode, which is read from XML
        /// once and then served from _interactionMode. The setter changes only the item's mode, so
        /// an existing character override keeps shadowing it.
        /// </summary>
        public string InteractionMode {
            get {
                string characterInteractionMode = GetCharacterInteractionMode(gameState.GetCurrentCharacterId());
                if (characterInteractionMode != null) return characterInteractionMode;

                if (_interactionMode == null) _interactionMode = dataNode.Attributes["interactionmode"].Value;
                return _interactionMode;
            }
            set {
                _interactionMode = value;
                dataNode.Attributes["interactionmode"].Value = value;
            }
        }

        /// <summary>
        /// Null is cached too, so a character without an override is looked up in XML only once.
        /// </summary>
        Dictionary<string, string> _characterInteractionMode = new Dictionary<string, string>();
        /// <summary>
        /// The character id is used as the name of a child element of dataNode, created on first
        /// use; the same element also holds that character's mouseoverref.
        /// </summary>
        internal void SetCharacterInteractionMode(string mode, string characterId) {
            XmlElement characterNode = dataNode.SelectSingleNode(characterId) as XmlElement;
            if (characterNode == null) {
                characterNode = dataNode.AppendChild(dataNode.OwnerDocument.CreateElement(characterId)) as XmlElement;
            }

            characterNode.SetAttribute("interactionmode", mode);
            if (!_characterInteractionMode.ContainsKey(characterId)) {
                _characterInteractionMode.Add(characterId, mode);
            } else {
                _characterInteractionMode[characterId] = mode;
            }
        }

        string GetCharacterInteractionMode(string characterId) {
            if (!_characterInteractionMode.ContainsKey(characterId)) {
                XmlElement characterNode = dataNode.SelectSingleNode(characterId) as XmlElement;
                if (characterNode != null && characterNode.Attributes["interactionmode"] != null) {
                    _characterInteractionMode.Add(characterId, characterNode.Attributes["interactionmode"].Value);
                } else {
                    _characterInteractionMode.Add(characterId, null);
                }
            }
            return _characterInteractionMode[characterId];
        }

        public string Name {
            get {
                return dataNode.Attributes["nameref"].Value;
            }
            set {
                dataNode.Attributes["nameref"].Value = value;
            }
        }

        public string CurrentScene {
            get {
                return dataNode.Attributes["currentscene"].Value;
            }
            set {
                dataNode.Attributes["currentscene"].Value = value;
            }
        }

        private string _currentLocation;

        /// <summary>
        /// The cached value is reloaded from XML whenever it is null or empty; the constructor's
        /// default none is a value and stays cached.
        /// </summary>
        public string CurrentLocation {
            get {
                if (string.IsNullOrEmpty(_currentLocation)) {
                    _currentLocation = dataNode.Attributes["currentlocation"].Value;
                }
                return _currentLocation;
            }
            set {
                _currentLocation = value;
                dataNode.Attributes["currentlocation"].Value = value;
            }
        }

        /// <summary>
        /// Gives every attribute that a getter indexes directly a default, so those getters never
        /// meet a missing attribute. interactionflags stays optional, and int.Parse throws
        /// FormatException if it holds no integer.
        /// </summary>
        public ItemState(XmlElement node, GameState parent) {
            gameState = parent;
            dataNode = node;

            interactionFlags = 0;
            if (dataNode.Attributes["visualisation"] == null) {
                dataNode.SetAttribute("visualisation", "default");
            }
            if (dataNode.Attributes["interactionmode"] == null) {
                dataNode.SetAttribute("interactionmode", "none");
            }
            if (dataNode.Attributes["mouseoverref"] == null) {
                dataNode.SetAttribute("mouseoverref", "none");
            }
            if (dataNode.Attributes["nameref"] == null) {
                dataNode.SetAttribute("nameref", "none");
            }
            if (dataNode.Attributes["currentscene"] == null) {
                dataNode.SetAttribute("currentscene", "none");
            }
            if (dataNode.Attributes["currentlocation"] == null) {
                dataNode.SetAttribute("currentlocation", "none");
            }

            if (dataNode.Attributes["interactionflags"] != null) {
                interactionFlags = int.Parse(dataNode.Attributes["interactionflags"].Value);
            }
        }

        /// <summary>
        /// Example: flags 1, AddInteractionFlag(4) gives 5; RemoveInteractionFlag(1) then leaves 4.
        /// </summary>
        public void AddInteractionFlag(int flag) {
            interactionFlags |= flag;
            UpdateInteractionFlag();
        }

        public void RemoveInteractionFlag(int flag) {
            interactionFlags &= ~flag;
            UpdateInteractionFlag();
        }

        /// <summary>
        /// Zero is stored as no attribute at all, which the constructor reads back as 0.
        /// </summary>
        private void UpdateInteractionFlag() {
            if (interactionFlags == 0) {
                if (dataNode.Attributes["interactionflags"] != null) {
                    dataNode.RemoveAttribute("interactionflags");
                }
            } else {
                dataNode.SetAttribute("interactionflags", interactionFlags.ToString());
            }
        }

        public void RemoveAllInteractionSequences() {
            XmlNodeList interactionNodes = dataNode.SelectNodes("interaction");
            foreach (XmlNode intnode in interactionNodes) {
                dataNode.RemoveChild(intnode);
            }
        }

        public void RemoveAllInteractionMouseovers() {
            XmlNodeList interactionNodes = dataNode.SelectNodes("interactmouseover");
            foreach (XmlNode intnode in interactionNodes) {
                dataNode.RemoveChild(intnode);
            }
        }

        /// <summary>
        /// Entries without characterId are the general ones; with characterId null only those
        /// match, so setting a general sequence never overwrites a character-specific one. A
        /// missing entry is created, then sequenceref is set.
        /// </summary>
        public void SetInteractionSequence(string mode, string seqid, string characterId = null) {
            XmlElement intnode;
            if (characterId == null) {
                intnode = dataNode.SelectSingleNode("interaction[@mode='" + mode + "' and not(@characterId)]") as XmlElement;
            } else {
                intnode = dataNode.SelectSingleNode("interaction[@mode='" + mode + "' and @characterId='" + characterId + "']") as XmlElement;
            }

            if (intnode == null) {
                intnode = dataNode.OwnerDocument.CreateElement("interaction");
                intnode.SetAttribute("mode", mode);
                if (characterId != null) {
                    intnode.SetAttribute("characterId", characterId);
                }
                dataNode.AppendChild(intnode);
            }

            intnode.SetAttribute("sequenceref", seqid);
        }

        /// <summary>
        /// Prefers the current character's entry, falls back to the general entry, and returns none
        /// when neither exists.
        /// </summary>
        public string GetInteractionSequenceId(string mode) {
            XmlElement intnode = dataNode.SelectSingleNode("interaction[@mode='" + mode + "' and @characterId='" + gameState.GetCurrentCharacterId() + "']") as XmlElement;

            if (intnode != null) {
                return intnode.Attributes["sequenceref"].Value;
            }

            intnode = dataNode.SelectSingleNode("interaction[@mode='" + mode + "' and not(@characterId)]") as XmlElement;
            if (intnode != null) {
                return intnode.Attributes["sequenceref"].Value;
            }

            return "none";
        }

        /// <summary>
        /// Looks for a used_by entry for this item in exactly the given character scope whose
        /// condition is missing or empty. The first such entry gets the new sequenceref; otherwise
        /// a new entry is appended.
        /// </summary>
        public void SetUsedByInteractionSequence(string itemid, string seqid, string characterId) {
            XmlNodeList intnodes = dataNode.SelectNodes("interaction[@mode='used_by' and @item='" + itemid + "']");
            XmlElement resultnode = null;
            foreach (XmlNode intnode in intnodes) {
                if (characterId == null ? intnode.Attributes["characterId"] == null : (intnode.Attributes["characterId"] != null && intnode.Attributes["characterId"].Value == characterId)) {
                    if (intnode.Attributes["condition"] == null || string.IsNullOrEmpty(intnode.Attributes["condition"].Value)) {
                        resultnode = intnode as XmlElement;
                        break;
                    }
                }
            }

            if (resultnode == null) {
                resultnode = dataNode.OwnerDocument.CreateElement("interaction");
                resultnode.SetAttribute("mode", "used_by");
                resultnode.SetAttribute("item", itemid);
                resultnode.SetAttribute("sequenceref", seqid);
                if (characterId != null) {
                    resultnode.SetAttribute("characterId", characterId);
                }
                dataNode.AppendChild(resultnode);
            } else {
                if (resultnode.Attributes["sequenceref"] != null) resultnode.RemoveAttribute("sequenceref");
                resultnode.SetAttribute("sequenceref", seqid);
            }
        }

        /// <summary>
        /// Conditioned entries are keyed by item, condition string and character scope together; a
        /// match gets its sequenceref replaced, otherwise one is created.
        /// </summary>
        public void SetUsedByInteractionSequence(string itemid, string seqid, string conditionstring, string characterId) {
            XmlElement intnode;
            if (characterId == null) {
                intnode = dataNode.SelectSingleNode("interaction[@mode='used_by' and @item='" + itemid + "' and @condition='" + conditionstring + "' and not(@characterId)]") as XmlElement;
            } else {
                intnode = dataNode.SelectSingleNode("interaction[@mode='used_by' and @item='" + itemid + "' and @condition='" + conditionstring + "' and @characterId='" + characterId + "']") as XmlElement;
            }

            if (intnode == null) {
                intnode = dataNode.OwnerDocument.CreateElement("interaction");
                intnode.SetAttribute("mode", "used_by");
                intnode.SetAttribute("item", itemid);
                intnode.SetAttribute("condition", conditionstring);
                if (characterId != null) {
                    intnode.SetAttribute("characterId", characterId);
                }
                dataNode.AppendChild(intnode);
            }

            intnode.SetAttribute("sequenceref", seqid);
        }

        /// <summary>
        /// Entries for other characters are skipped. The first conditioned entry, in document
        /// order, whose condition the hand item's logic reports InState returns at once;
        /// unconditioned entries are fallbacks and the last one seen wins. Example: a general entry
        /// A without condition followed by B with condition lit returns B's sequence while the
        /// logic is in lit, otherwise A's. With no match the result is null, not none.
        /// </summary>
        public string GetUsedByInteractionSequenceId(Assets.ItemAsset handItem) {
            XmlNodeList intnodes = dataNode.SelectNodes("interaction[@mode='used_by' and @item='" + handItem.Id + "']");
            XmlNode defaultnode = null;
            foreach (XmlNode intnode in intnodes) {
                if (intnode.Attributes["characterId"] != null && intnode.Attributes["characterId"].Value != gameState.GetCurrentCharacterId()) continue;

                if (intnode.Attributes["condition"] != null && !string.IsNullOrEmpty(intnode.Attributes["condition"].Value)) {
                    string condition = intnode.Attributes["condition"].Value;
                    if (handItem.Logic.InState(condition)) {
                        string seqid = intnode.Attributes["sequenceref"].Value;
                        return seqid;
                    }
                } else {
                    defaultnode = intnode;
                }
            }

            if (defaultnode == null) {
                return null;
            }

            return defaultnode.Attributes["sequenceref"].Value;

        }

        public override string ToString() {
            return "ItemState";
        }

        /// <summary>
        /// Without a hand item, the current character's mouseoverref wins over the item's default
        /// text.
        /// </summary>
        internal string GetMouseOverText(Assets.ItemAsset handItem) {
            string characterId = gameState.GetCurrentCharacterId();

            if (handItem == null) {
                XmlElement characterNode = dataNode.SelectSingleNode(characterId) as XmlElement;
                if (characterNode != null && characterNode.HasAttribute("mouseoverref")) {
                    return characterNode.GetAttribute("mouseoverref");
                }

                return dataNode.Attributes["mouseoverref"].Value;
            }

            // Unlike the used_by lookup, an empty condition attribute is still tested as a
            // condition; only a missing one makes a fallback, and a later fallback replaces an
            // earlier one.
            XmlNode defaultnode = null;
            XmlNodeList moSeqNodes = dataNode.SelectNodes("interactmouseover[@itemref='" + handItem.Id + "']");
            foreach (XmlNode moSeqNode in moSeqNodes) {
                if (moSeqNode.Attributes["characterId"] != null && moSeqNode.Attributes["characterId"].Value != characterId) continue;
                if (moSeqNode.Attributes["condition"] == null) {
                    defaultnode = moSeqNode;
                    continue;
                }
                string condition = moSeqNode.Attributes["condition"].Value;
                if (handItem.Logic.InState(condition)) {
                    // A matching conditioned node without textref does not return; the search goes
                    // on.
                    if (moSeqNode.Attributes["textref"] != null) {
                        string textref = moSeqNode.Attributes["textref"].Value;
                        return textref;
                    }
                }
            }
            if (defaultnode != null) {
                return defaultnode.Attributes["textref"].Value;
            } else {
                return "none";
            }
        }

        /// <summary>
        /// A null text stores none. Without a hand item the text goes to the item's default or to
        /// the character's child element; with one it goes to the interactmouseover entry for that
        /// item in the exact character scope, either the unconditioned entry or the one matching
        /// condition, created when missing.
        /// </summary>
        internal void SetMouseOverText(Assets.TextAsset text,Assets.ItemAsset handItem, string condition, string characterId = null) {
            string textref = "none";
            if (text != null) textref = text.Id;

            if (handItem == null) {
                if (characterId == null) {
                    dataNode.Attributes["mouseoverref"].Value = textref;
                } else {
                    XmlElement characterNode = dataNode.SelectSingleNode(characterId) as XmlElement;
                    if (characterNode == null) {
                        characterNode = dataNode.AppendChild(dataNode.OwnerDocument.CreateElement(characterId)) as XmlElement;
                    }
                    characterNode.SetAttribute("mouseoverref", textref);
                }
            } else {
                if (condition == null) {
                    XmlNodeList moSeqNodes;
                    if (characterId == null) {
                        moSeqNodes = dataNode.SelectNodes("interactmouseover[@itemref='" + handItem.Id + "' and not(@characterId)]");
                    } else {
                        moSeqNodes = dataNode.SelectNodes("interactmouseover[@itemref='" + handItem.Id + "' and @characterId='" + characterId + "']");
                    }
                    // Only a node without a condition attribute is replaced, and the method
                    // returns after the first one; if none exists a new entry is added below.
                    foreach (XmlNode moSeqNode in moSeqNodes) {
                        if (moSeqNode.Attributes["condition"] == null) {
                            moSeqNode.Attributes["textref"].Value = textref;
                            return;
                        }
                    }

                    //add new
                    XmlElement intMoSeqNode = dataNode.OwnerDocument.CreateElement("interactmouseover");
                    intMoSeqNode.SetAttribute("itemref", handItem.Id);
                    intMoSeqNode.SetAttribute("textref", textref);
                    if (characterId != null) {
                        intMoSeqNode.SetAttribute("characterId", characterId);
                    }
                    dataNode.AppendChild(intMoSeqNode);
                } else {
                    XmlElement intMoSeqNode;
                    if (characterId == null) {
                        intMoSeqNode = dataNode.SelectSingleNode("interactmouseover[@itemref='" + handItem.Id + "' and @condition='" + condition + "' and not(@characterId)]") as XmlElement;
                    } else {
                        intMoSeqNode = dataNode.SelectSingleNode("interactmouseover[@itemref='" + handItem.Id + "' and @condition='" + condition + "' and @characterId='" + characterId + "']") as XmlElement;
                    }
                    if (intMoSeqNode == null) {
                        intMoSeqNode = dataNode.OwnerDocument.CreateElement("interactmouseover");
                        intMoSeqNode.SetAttribute("itemref", handItem.Id);
                        intMoSeqNode.SetAttribute("condition", condition);
                        if (characterId != null) {
                            intMoSeqNode.SetAttribute("characterId", characterId);
                        }
                        dataNode.AppendChild(intMoSeqNode);
                    }
                    intMoSeqNode.SetAttribute("textref", textref);
                }
            }
        }
    }
}
