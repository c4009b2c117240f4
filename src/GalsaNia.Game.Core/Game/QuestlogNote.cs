using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A journal note consists of an identifier and the latest note data.
    /// </summary>
    class QuestlogNote
    {
        /// <summary>
        /// Data element node
        /// </summary>
        private XmlElement _element;

        /// <summary>
        /// (Inner XML) Data of the journal note you can use.
        /// </summary>
        public string Data
        {
            get
            {
                return _element.InnerXml;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="element">Data element node</param>
        public QuestlogNote(XmlElement element)
        {
            // The note reads and writes the element directly, with no separate copy of its data.
            _element = element;
        }

        /// <summary>
        /// Appends data to the journal note.
        /// </summary>
        /// <param name="data">Data to append</param>
        public void AddData(string data)
        {
            if (_element.InnerXml == null)
            {
                _element.InnerXml = "";
            }
            // The data is appended as markup, not as plain text, so it must be a well-formed XML
            // fragment. The whole content is reparsed, and malformed data throws XmlException. For
            // example, "<b>x</b>" adds an element.
            _element.InnerXml += data;
        }

        /// <summary>
        /// False, if the note should be visible only if the user
        /// has received it. This attribute marks if the note should
        /// be visible from the start.
        /// </summary>
        public bool Visible
        {
            get
            {
                // The comparison is exact against "True", the text Show writes; a value of "true"
                // reads as not visible.
                return _element.GetAttribute("visible") == true.ToString();
            }
        }

        /// <summary>
        /// Identifier of the journal note, otherwise null.
        /// </summary>
        public string Id
        {
            get
            {
                // GetAttribute returns an empty string for a missing attribute.
                return _element.GetAttribute("id");
            }
            set
            {
                _element.SetAttribute("id", value);
            }
        }

        /// <summary>
        /// Title of the journal note, otherwise null.
        /// </summary>
        public string Title
        {
            get
            {
                return _element.GetAttribute("title");
            }
            set
            {
                _element.SetAttribute("title", value);
            }
        }

        /// <summary>
        /// Shows the journal note by setting its visible attribute
        /// to true.
        /// </summary>
        public void Show()
        {
            // There is no matching call to hide the note again.
            _element.SetAttribute("visible", true.ToString());
        }
    }
}
