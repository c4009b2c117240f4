/*
 * A key-value store kept directly inside a caller-supplied XML element. Each type is a child
 * element found by evaluating the type string as XPath, and each key is an attribute on it, named
 * value by default. Reads fall back to a default when the element or attribute is missing. Writes
 * create the child on demand, so changes land in the owning document.
 */
using System;


using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class PersistenceState
    {
        XmlElement dataNode;

        public PersistenceState(XmlElement node)
        {
            dataNode = node;
        }

        public bool HasData(string type)
        {
            // The type is an XPath relative to dataNode, so a plain name matches the first child
            // element with that name.
            return !(dataNode.SelectSingleNode(type) == null);
        }

        public string GetData(string type, string key = "value", string defaultValue = null)
        {
            XmlElement element = dataNode.SelectSingleNode(type) as XmlElement;

            if (element != null && element.HasAttribute(key))
            {
                return element.GetAttribute(key);
            }

            return defaultValue;
        }

        public T GetData<T>(string type, string key = "value", T defaultValue = default(T)) where T : IComparable
        {
            XmlElement element = dataNode.SelectSingleNode(type) as XmlElement;

            if (element != null && element.HasAttribute(key))
            {
                // Values are stored as text. For example, SetData<int>("gold", value: 5) writes
                // gold value="5", and GetData<int>("gold") parses it back to 5. Text that can't be
                // parsed throws rather than returning the default.
                return Parse<T>(element.GetAttribute(key));
            }

            return defaultValue;
        }

        public void SetData(string type, string key = "value", string value = "")
        {
            XmlElement element = dataNode.SelectSingleNode(type) as XmlElement;

            if (element == null)
            {
                dataNode.AppendChild(element = dataNode.OwnerDocument.CreateElement(type));
            }

            element.SetAttribute(key, value);
        }

        public void SetData<T>(string type, string key = "value", T value = default(T)) where T : IComparable
        {
            XmlElement element = dataNode.SelectSingleNode(type) as XmlElement;

            if (element == null)
            {
                dataNode.AppendChild(element = dataNode.OwnerDocument.CreateElement(type));
            }

            // ToString and Convert.ChangeType both use the current culture, so numbers round-trip
            // only under the same culture.
            element.SetAttribute(key, value.ToString());
        }

        public void ClearData(string type)
        {
            XmlElement element = dataNode.SelectSingleNode(type) as XmlElement;

            if (element != null)
            {
                // Only the first matching child is removed, and nothing happens when none exists.
                dataNode.RemoveChild(element);
            }
        }

        private T Parse< T >(string value)
        {
            // Enums are read back from the member name that ToString wrote, and other types go
            // through Convert.ChangeType.
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value);
            }
            else
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
