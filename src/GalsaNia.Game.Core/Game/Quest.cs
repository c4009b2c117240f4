/*
 * Wraps a quest element of the questlog and creates one QuestSlot per slot child when constructed.
 * Values are read from and written to the XML attributes on each access. The slot list is a cache
 * that AddSlot keeps in step with the XML by appending to both. Slots are found by id through a
 * linear search returning the first match, while SetSlotHintsActive addresses them by their index
 * in that list.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A quest of the questlog: &lt;quest id points active solved&gt; holding its slots.
    /// </summary>
    public class Quest
    {
        /// <summary>
        /// Data element node
        /// </summary>
        private XmlElement _element;

        private List<QuestSlot> _slots = new List<QuestSlot>();

        public Quest(XmlElement questNode)
        {
            _element = questNode;

            foreach (XmlNode slotNode in _element.SelectNodes("slot"))
            {
                _slots.Add(new QuestSlot(slotNode as XmlElement));
            }
        }

        public string Id
        {
            get { return _element.GetAttribute("id"); }
        }

        public int Points
        {
            get
            {
                int points;
                // TryParse leaves 0 when the attribute is missing or not an integer, so such a
                // quest counts as 0 points.
                int.TryParse(_element.GetAttribute("points"), out points);
                return points;
            }
        }

        public bool Active
        {
            // Only the exact text "True", as written by Activate, counts; "true" or a missing
            // attribute reads as false.
            get { return _element.GetAttribute("active") == true.ToString(); }
        }

        public bool Solved
        {
            get { return _element.GetAttribute("solved") == true.ToString(); }
        }

        public List<QuestSlot> Slots
        {
            get { return _slots; }
        }

        public void Activate()
        {
            _element.SetAttribute("active", true.ToString());
        }

        public void Solve()
        {
            _element.SetAttribute("solved", true.ToString());
        }

        /// <summary>
        /// Adds a slot with the given data, or returns the slot of that id if it exists.
        /// </summary>
        public QuestSlot AddSlot(string slotId, string html)
        {
            // An existing slot is returned as is; the html passed in is not applied to it.
            QuestSlot slot = GetSlot(slotId);
            if (slot == null)
            {
                XmlElement slotElement = _element.OwnerDocument.CreateElement("slot");
                _element.AppendChild(slotElement);
                slot = new QuestSlot(slotElement);
                slot.Id = slotId;
                slot.Data = html;
                _slots.Add(slot);
            }
            return slot;
        }

        public QuestSlot.Hint AddSlotHint(string slotId, string hintId, string html)
        {
            QuestSlot slot = GetSlot(slotId);
            if (slot == null)
            {
                // An unknown slot id yields null rather than creating the slot.
                return null;
            }
            return slot.AddHint(hintId, html);
        }

        /// <summary>
        /// Enables or disables the hints of the slot at the given index.
        /// </summary>
        public void SetSlotHintsActive(int slot, bool active)
        {
            // Out-of-range indexes are ignored; with three slots, index 3 or -1 changes nothing.
            if (slot < 0 || slot >= _slots.Count)
            {
                return;
            }
            foreach (QuestSlot.Hint hint in _slots[slot].Hints)
            {
                if (active)
                    hint.Enable();
                else
                    hint.Disable();
            }
        }

        private QuestSlot GetSlot(string slotId)
        {
            foreach (QuestSlot slot in _slots)
            {
                if (slot.Id == slotId)
                    return slot;
            }
            return null;
        }
    }
}
