/*
 * Wraps a slot element of a quest and its hint children. Hints are wrapped once at construction,
 * and AddHint appends to the XML and the list together. Flags are stored as attributes holding
 * "True" or "False"; any other text or a missing attribute reads as false, so a new hint starts
 * disabled and hidden. HasHints combines these flags to tell whether an unsolved slot still has
 * hints that may be shown.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A slot (a step) of a quest: &lt;slot id visible solved&gt;&lt;data&gt;html&lt;/data&gt; and its hints.
    /// </summary>
    public class QuestSlot
    {
        /// <summary>
        /// A hint to a slot: &lt;hint id visible enabled&gt;html&lt;/hint&gt;.
        /// </summary>
        public class Hint
        {
            private XmlElement _element;

            public Hint(XmlElement element)
            {
                _element = element;
            }

            public string Id
            {
                get { return _element.GetAttribute("id"); }
                internal set { _element.SetAttribute("id", value); }
            }

            public bool Visible
            {
                get { return _element.GetAttribute("visible") == true.ToString(); }
            }

            /// <summary>
            /// Hints start disabled until Enable is called, for example through
            /// Quest.SetSlotHintsActive.
            /// </summary>
            internal bool Enabled
            {
                get { return _element.GetAttribute("enabled") == true.ToString(); }
            }

            public string Data
            {
                get { return _element.InnerXml; }
                // Assigned as inner XML, so the html is parsed as markup; text that is not
                // well-formed XML throws XmlException.
                internal set { _element.InnerXml = value; }
            }

            public void Show()
            {
                _element.SetAttribute("visible", true.ToString());
            }

            public void Enable()
            {
                _element.SetAttribute("enabled", true.ToString());
            }

            public void Disable()
            {
                _element.SetAttribute("enabled", false.ToString());
            }
        }

        private XmlElement _element;
        private List<Hint> _hints = new List<Hint>();

        public QuestSlot(XmlElement element)
        {
            _element = element;

            foreach (XmlNode hintNode in _element.SelectNodes("hint"))
            {
                _hints.Add(new Hint(hintNode as XmlElement));
            }
        }

        public string Id
        {
            get { return _element.GetAttribute("id"); }
            internal set { _element.SetAttribute("id", value); }
        }

        public bool Visible
        {
            get { return _element.GetAttribute("visible") == true.ToString(); }
        }

        private bool Solved
        {
            get { return _element.GetAttribute("solved") == true.ToString(); }
        }

        /// <summary>
        /// (Inner XML) Data of the slot.
        /// </summary>
        public string Data
        {
            get
            {
                XmlNode data = _element.SelectSingleNode("data");
                // A slot without a data child reads as an empty string.
                return data != null ? data.InnerXml : "";
            }
            internal set
            {
                XmlNode data = _element.SelectSingleNode("data");
                if (data == null)
                {
                    // Prepending puts data before any hint elements already present or appended
                    // later.
                    data = _element.PrependChild(_element.OwnerDocument.CreateElement("data"));
                }
                data.InnerXml = value;
            }
        }

        public List<Hint> Hints
        {
            get { return _hints; }
        }

        /// <summary>
        /// True while the slot is unsolved and has enabled hints not yet shown.
        /// </summary>
        public bool HasHints()
        {
            // A solved slot reports no hints, whatever its hint flags say.
            if (Solved)
            {
                return false;
            }
            foreach (Hint hint in _hints)
            {
                // For example, hints (enabled, shown) and (enabled, not shown) give true; if every
                // enabled hint is already shown, the result is false.
                if (hint.Enabled && !hint.Visible)
                    return true;
            }
            return false;
        }

        internal Hint AddHint(string hintId, string html)
        {
            // A hint id that already exists returns that hint unchanged, ignoring the new html.
            foreach (Hint existing in _hints)
            {
                if (existing.Id == hintId)
                    return existing;
            }
            // AppendChild returns the node it added, so the wrapper points at the element now
            // inside the slot.
            Hint hint = new Hint((XmlElement)_element.AppendChild(_element.OwnerDocument.CreateElement("hint")));
            hint.Id = hintId;
            hint.Data = html;
            _hints.Add(hint);
            return hint;
        }

        public void Show()
        {
            _element.SetAttribute("visible", true.ToString());
        }

        public void Solve()
        {
            _element.SetAttribute("solved", true.ToString());
        }
    }
}
