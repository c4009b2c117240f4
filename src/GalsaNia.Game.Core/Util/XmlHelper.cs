/*
 * Wraps one XmlElement and gives typed reads and writes of its attributes, its inner text and its
 * child elements. Paths passed to the lookup methods are XPath expressions evaluated against the
 * wrapped element, and child nodes are returned as new wrappers around the same DOM, so edits
 * through them change the owning document. Typed reads go through Parse and writes through Format,
 * both culture invariant, so a value written on one machine reads back the same on another. Dates
 * and time spans use round-trip formats of their own instead of Parse and Format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GalsaNia.Game.Core.Util
{
    /// <summary>
    /// Typed access to an xml element, its attributes, its text and its child elements.
    /// Values are written and read culture invariant.
    /// </summary>
    public class XmlHelper
    {
        private XmlElement element;

        public XmlHelper(XmlElement element)
        {
            this.element = element;
        }

        public XmlDocument Document
        {
            get { return element.OwnerDocument; }
        }

        #region child nodes

        /// <summary>
        /// The path is evaluated as XPath, so "a/b" finds a grandchild. A match that is not an
        /// element, such as a text or attribute node, counts as missing and gives null.
        /// </summary>
        public XmlHelper GetChildNode(string path)
        {
            XmlElement child = element.SelectSingleNode(path) as XmlElement;
            return child != null ? new XmlHelper(child) : null;
        }

        public IEnumerable<XmlHelper> GetChildNodes(string path)
        {
            // SelectNodes can also return text, attribute or comment nodes for some paths. Only
            // element nodes are wrapped; the others are skipped silently.
            foreach (XmlNode node in element.SelectNodes(path))
            {
                if (node is XmlElement)
                    yield return new XmlHelper((XmlElement)node);
            }
        }

        public IEnumerable<XmlHelper> GetAllChildNodes()
        {
            return GetChildNodes("*");
        }

        /// <summary>
        /// The existing first match is returned when there is one. Otherwise a new empty element is
        /// appended at the end of this element's children.
        /// </summary>
        public XmlHelper GetOrCreateChildNode(string name)
        {
            XmlHelper child = GetChildNode(name);
            return child != null ? child : CreateChildNode(name);
        }

        public XmlHelper CreateChildNode(string name)
        {
            XmlElement child = Document.CreateElement(name);
            element.AppendChild(child);
            return new XmlHelper(child);
        }

        public XmlElement GetElement(string path)
        {
            return element.SelectSingleNode(path) as XmlElement;
        }

        public void ImportElement(XmlElement source)
        {
            // ImportNode makes a deep copy owned by this document. Appending the source directly
            // would fail when it belongs to another XmlDocument, and the source itself is left
            // untouched.
            element.AppendChild(Document.ImportNode(source, true));
        }

        #endregion

        #region attributes

        public string GetAttribute(string name, string defaultValue)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
        }

        /// <summary>
        /// The default is returned only when the attribute is absent. A present but empty or
        /// malformed attribute still goes through Parse and can throw.
        /// </summary>
        public T GetAttribute<T>(string name, T defaultValue)
        {
            return element.HasAttribute(name) ? Parse<T>(element.GetAttribute(name)) : defaultValue;
        }

        public void SetAttribute(string name, object value)
        {
            element.SetAttribute(name, Format(value));
        }

        #endregion

        #region values

        public string GetValue()
        {
            return element.InnerText;
        }

        public T GetValue<T>()
        {
            return Parse<T>(element.InnerText);
        }

        public float GetFloatValue()
        {
            return GetValue<float>();
        }

        public void SetValue(object value)
        {
            element.InnerText = Format(value);
        }

        public string GetText()
        {
            return GetValue();
        }

        public void SetText(string text)
        {
            SetValue(text);
        }

        public DateTime GetDateTime()
        {
            // RoundtripKind keeps the DateTimeKind that the "o" format wrote, so a UTC value read
            // back is still UTC.
            return DateTime.Parse(element.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public void SetDateTime(DateTime value)
        {
            element.InnerText = value.ToString("o", CultureInfo.InvariantCulture);
        }

        public TimeSpan GetTimeSpan()
        {
            return TimeSpan.Parse(element.InnerText, CultureInfo.InvariantCulture);
        }

        public void SetTimeSpan(TimeSpan value)
        {
            // The "c" format is the invariant constant form [-][d.]hh:mm:ss[.fffffff], e.g. one
            // day, two hours and three minutes is written "1.02:03:00", and GetTimeSpan parses it
            // back.
            element.InnerText = value.ToString("c", CultureInfo.InvariantCulture);
        }

        #endregion

        private static T Parse<T>(string text)
        {
            // Enum names are matched case-insensitively after trimming, so " walk " reads as a
            // member named Walk. Numeric text is accepted by Enum.Parse as well.
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), text.Trim(), true);
            // Invariant parsing makes "1.5" read as 1.5 on every culture. Text that does not
            // convert makes ChangeType throw instead of returning a default.
            return (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            // Convert.ToString turns null into an empty string, so setting a null value writes an
            // empty attribute or empty text.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
