using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A collection of properties, where you can add, remove and get.
    /// </summary>
    public class AssetLogicPropertiesCollection
    {


        /// <summary>
        /// Holds all system properties, that cannot be removed.
        /// </summary>
        private Dictionary<string, AssetPropertyItem> systemProperties;

        /// <summary>
        /// Holds all custom properties, that can be removed.
        /// </summary>
        private Dictionary<string, AssetPropertyItem> customProperties;

        /// <summary>
        /// Changes in the event block, that are reset when the behaviour is serialized
        /// </summary>
        private Dictionary<string, AssetPropertyItem> changedProperties;

        /// <summary>
        /// The asset, this logic belongs to, is target for all actions changing properties of loogics.
        /// </summary>
        private AssetLogic owner;


        /// <summary>
        /// Event, that is called, when properties are modified
        /// </summary>
        public event EventHandler PropertiesChanged;

        /// <summary>
        /// Invokes the PropertiesChanged event.
        /// </summary>
        private void RaiseProperiesChanged()
        {
            // Testing for null avoids a NullReferenceException when nobody has subscribed.
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new EventArgs());
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public AssetLogicPropertiesCollection(AssetLogic owner)
        {
            // The owner is only read when building the error message for an unknown key in
            // GetProperty.
            this.owner = owner;
            this.systemProperties = new Dictionary<string, AssetPropertyItem>();
            this.customProperties = new Dictionary<string, AssetPropertyItem>();
            this.changedProperties = new Dictionary<string, AssetPropertyItem>();
        }


        /// <summary>
        /// Adds a new property with the specified datatype, key and value.
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddProperty(AssetPropertyDatatype datatype, string key, object value)
        {
            // Only custom keys are checked, so a key already held as a system property can also be
            // added here; GetProperty then returns the system one. A duplicate custom key is
            // ignored and raises no event.
            if (!customProperties.ContainsKey(key))
            {
                customProperties.Add(key, new AssetPropertyItem(datatype, key, value));
                RaiseProperiesChanged();
            }
        }

        /// <summary>
        /// Adds a new system property, than cannot be removed.
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddSystemProperty(AssetPropertyDatatype datatype, string key, object value)
        {
            // A duplicate system key is ignored and raises no event.
            if (!systemProperties.ContainsKey(key))
            {
                systemProperties.Add(key, new AssetPropertyItem(datatype, key, value));
                RaiseProperiesChanged();
            }
        }

        /// <summary>
        /// Returns a list of all keys of all properties.
        /// </summary>
        /// <returns>list of keys</returns>
        public string[] GetKeys()
        {
            // System keys come first, then custom keys; a key held in both lists appears twice.
            List<string> result = new List<string>();
            result.AddRange(systemProperties.Keys);
            result.AddRange(customProperties.Keys);
            return result.ToArray();
        }

        /// <summary>
        /// Gets a value indicating if this collection contains a property with the specified key, ignoring any changes
        /// </summary>
        public bool HasProperty(string key)
        {
            if (systemProperties.ContainsKey(key))
            {
                return true;
            }

            if (customProperties.ContainsKey(key))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the property with the specified key, disregarding any modifications
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public AssetPropertyItem GetProperty(string key)
        {
            // System properties win over a custom property with the same key.
            if (systemProperties.ContainsKey(key))
            {
                return systemProperties[key];
            }


            if (customProperties.ContainsKey(key))
            {
                return customProperties[key];
            }

            // An unknown key throws, so call HasProperty or Contains first when the key may be
            // missing.
            throw new Exception(String.Format("Property '{0}' of Asset '{1}' is unknown!", key, owner.ControlledAsset.Id));
        }


        /// <summary>
        /// Returns true, if there exists a property with the specified key.
        /// </summary>
        /// <param name="key">key of a property</param>
        /// <returns>true, if this collection contains a property with this key.</returns>
        public bool Contains(string key)
        {
            return systemProperties.ContainsKey(key) || customProperties.ContainsKey(key);
        }

        /// <summary>
        /// Returns true, if property with the specified key is a system property.
        /// </summary>
        /// <param name="key">key of a property</param>
        /// <returns>true, if property is a system property</returns>
        public bool IsSystemProperty(string key)
        {
            return systemProperties.ContainsKey(key);
        }



        /// <summary>
        /// Returns the value of the property with the specified key.
        /// </summary>
        /// <param name="key">Key of the property</param>
        /// <returns>Value of the property.</returns>
        public object GetPropertyValue(string key)
        {
            // A pending change set through SetPropertyValue hides the stored value until Reset
            // clears it.
            if (changedProperties.ContainsKey(key))
            {
                return changedProperties[key].Value;
            }
            return GetProperty(key).Value;
        }

        /// <summary>
        /// Returns the type of the value of the specified property.
        /// </summary>
        /// <param name="key">Key of the property.</param>
        /// <returns>Type of the property.</returns>
        public Type GetPropertyType(string key)
        {
            // The datatype always comes from the stored item, never from a pending change.
            AssetPropertyItem item = GetProperty(key);
            return AssetPropertyItem.GetType(item.Datatype);
        }

        /// <summary>
        /// Sets the value of the property with the specified key.
        /// </summary>
        /// <param name="key">Key of the property.</param>
        /// <param name="value">New value of the property</param>
        public void SetPropertyValue(string key, object value)
        {
            // The first change copies the stored item, so the stored value stays as the default
            // that Reset returns to. GetProperty throws for an unknown key, so only existing
            // properties can be set. No PropertiesChanged event is raised here.
            if (!changedProperties.ContainsKey(key))
            {
                AssetPropertyItem item = GetProperty(key);

                changedProperties.Add(key, item.Copy());

            }

            changedProperties[key].SetValue(value);

        }

        /// <summary>
        /// Invoked after serialisation, applies defaults
        /// </summary>
        public void Reset()
        {
            // After this, GetPropertyValue returns the stored values again.
            changedProperties.Clear();
        }


        /// <summary>
        /// Add the properties from the xml to the collection.
        /// </summary>
        /// <param name="logicnode">action node in an xml document</param>
        public void FromXml(XmlElement logicnode)
        {
            // Only direct child "property" elements are read. Entries missing key or value are
            // skipped. A duplicate key throws from Dictionary.Add, unlike AddProperty. The event
            // fires once per property read.
            XmlNodeList propertyNodes = logicnode.SelectNodes("property");
            foreach (XmlElement node in propertyNodes)
            {
                if (node.Attributes["key"] != null && node.Attributes["value"] != null)
                {
                    AssetPropertyDatatype datatype = AssetPropertyItem.StringToDatatype(node.GetAttribute("datatype"));
                    string key = node.GetAttribute("key");
                    object val = AssetPropertyItem.Parse(datatype, node.GetAttribute("value"));
                    customProperties.Add(key, new AssetPropertyItem(datatype, key, val));
                    RaiseProperiesChanged();
                }
            }
        }

        /// <summary>
        /// Writes this collection to the xml.
        /// </summary>
        /// <param name="logicnode">xml node of a logic</param>
        public void ToXml(XmlElement logicnode)
        {
            // Only stored custom values are written. System properties and pending changes are
            // never saved.
            foreach (AssetPropertyItem p in customProperties.Values)
            {
                // a required node cannot be deleted so it does not need
                // to be saved.
                XmlElement node = logicnode.OwnerDocument.CreateElement("property");
                node.SetAttribute("datatype", AssetPropertyItem.DatatypeToString(p.Datatype));
                node.SetAttribute("key", p.Key);
                node.SetAttribute("value", p.Value.ToString());
                logicnode.AppendChild(node);

            }
        }

        /// <summary>
        /// Removes the property with the specified key.
        /// </summary>
        /// <param name="key">Key of the property</param>
        public void Remove(string key)
        {
            if (customProperties.ContainsKey(key)) // system properties cannot be removed
            {
                customProperties.Remove(key);
                RaiseProperiesChanged();
            }
        }


        /// <summary>
        /// Copies this collection's custom properties into target, each as a separate Copy. A key
        /// the target already has keeps the target's item. The event fires once per added item and
        /// once more at the end, even when nothing was copied.
        /// </summary>
        public void CopyTo(AssetLogicPropertiesCollection target)
        {
            foreach (AssetPropertyItem item in customProperties.Values)
            {
                if (!target.customProperties.ContainsKey(item.Key))
                {
                    AssetPropertyItem newItem = item.Copy();
                    target.customProperties.Add(newItem.Key, newItem);
                    target.RaiseProperiesChanged();
                }
            }

            target.RaiseProperiesChanged();

        }

    }
}
