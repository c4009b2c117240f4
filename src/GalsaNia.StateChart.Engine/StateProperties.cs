/*
 * Holds a string-to-string property map for a state, with XML import and export as property
 * elements carrying key and value attributes. BasicState.CollectProperties builds a merged set
 * through Merge, and the interpreter hands that set to the data model around each action and
 * condition.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.StateChart.Engine
{
    public class StateProperties
    {
        private Dictionary<string, string> _properties;

        public StateProperties()
        {
            _properties = new Dictionary<string, string>();
        }

        internal void ExportToXml(XmlElement propertiesNode)
        {
            foreach (KeyValuePair<string, string> kvp in _properties)
            {
                XmlElement eProperty = propertiesNode.OwnerDocument.CreateElement("property");
                eProperty.SetAttribute("key", kvp.Key);
                eProperty.SetAttribute("value", kvp.Value);
                propertiesNode.AppendChild(eProperty);
            }
        }

        /// <summary>
        /// Reads each direct child element named property. A missing attribute gives an empty
        /// string, and a repeated key keeps the later value.
        /// </summary>
        internal void ParseFromXml(XmlNode node)
        {
            foreach (XmlElement element in node.SelectNodes("property"))
            {
                string key = element.GetAttribute("key");
                string value = element.GetAttribute("value");
                SetProperty(key, value);
            }
        }

        public void SetProperty(string key, string value)
        {
            if (_properties.ContainsKey(key))
            {
                _properties[key] = value;
            }
            else
            {
                _properties.Add(key, value);
            }
        }

        /// <summary>
        /// Returns the live key collection, so changing properties while enumerating it throws.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            return _properties.Keys;
        }

        /// <summary>
        /// The dictionary is copied, so later changes to either object do not affect the other.
        /// </summary>
        public StateProperties Copy()
        {
            StateProperties result = new StateProperties();
            result._properties = new Dictionary<string, string>(_properties);
            return result;
        }

        /// <summary>
        /// A missing key yields null rather than throwing.
        /// </summary>
        public string GetProperty(string key)
        {
            if (_properties.ContainsKey(key))
            {
                return _properties[key];
            }
            return null;
        }

        public void RemoveProperty(string key)
        {
            if (_properties.ContainsKey(key))
            {
                _properties.Remove(key);
            }
        }

        /// <summary>
        /// Adds only keys not already present, so values already here take precedence; a null
        /// argument is ignored.
        /// </summary>
        internal void Merge(StateProperties stateProperties)
        {
            if (stateProperties == null)
                return;
            foreach (KeyValuePair<string, string> kvp in stateProperties._properties)
            {
                if (!_properties.ContainsKey(kvp.Key))
                {
                    _properties.Add(kvp.Key, kvp.Value);
                }
            }

        }

        /// <summary>
        /// Each pair is written as key=value followed by a space, e.g. a=1 b=2 with a trailing
        /// space; an empty map yields an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            foreach (KeyValuePair<string, string> kvp in _properties)
            {
                result += kvp.Key + "=" + kvp.Value + " ";
            }
            return result;
        }

    }
}
