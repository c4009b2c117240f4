using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
#pragma warning disable 1591 
namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A class that holds and manages parameters to an asset. Every asset gets an eventlist and progression
    /// which will be used by the finite domain specific language.
    /// </summary>
    public class AssetLogicParametersCollection
    {
        /// <summary>
        /// Raised by the indexer setter, by Remove and on the target of CopyTo. FromXml raises it
        /// once per loaded parameter because it stores through the indexer.
        /// </summary>
        public event EventHandler ParametersChanged;

        private void RaiseParametersChanged()
        {
            if (ParametersChanged != null)
                ParametersChanged(this, new EventArgs());
        }

        /// <summary>
        /// Construct a new Parameter Collection
        /// </summary>
        public AssetLogicParametersCollection()
        {
            parameters = new Dictionary<String,AssetRef>();
        }

        Dictionary<String, AssetRef> parameters;

        /// <summary>
        /// Access parameters
        /// </summary>
        /// <param name="key">the key of the parameter</param>
        /// <returns></returns>
        public AssetRef this[String key]
        {
            get
            {
                // A missing key yields null instead of throwing, so callers cannot tell an absent
                // key from one stored with a null value.
                if (parameters.ContainsKey(key))
                {
                    return parameters[key];
                }
                else
                {
                    return null;
                }
            }
            // Adds or replaces, and raises ParametersChanged every time, even if the value is
            // unchanged.
            set
            {
                if (parameters.ContainsKey(key))
                {
                    parameters[key] = value;
                }
                else
                {
                    parameters.Add(key, value);
                }
                RaiseParametersChanged();
            }
        }

        /// <summary>
        /// get the parameter keys
        /// </summary>
        /// <returns></returns>
        public string[] GetKeys()
        {
            string[] keyArray = new string[parameters.Keys.Count];
            // Returns a copy, so callers may change the collection while using the array.
            parameters.Keys.CopyTo(keyArray, 0);
            return keyArray;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public IEnumerable<AssetRef> Values
        {
            get
            {
                // Enumerates the live dictionary lazily, so changing the collection during
                // enumeration makes the enumerator throw.
                foreach (AssetRef val in parameters.Values)
                {
                    yield return val;
                }
            }
        }

        /// <summary>
        /// check if parameters contain certain (character/pointer/transport/boolean) parameter with key
        /// </summary>
        /// <param name="key">the id of the parameter</param>
        /// <returns></returns>
        public bool Contains(string key)
        {
            return parameters.ContainsKey(key);
        }

        /// <summary>
        /// remove a parameter
        /// </summary>
        /// <param name="key">the id/key of the parameter to remove</param>
        public void Remove(string key)
        {
            // ParametersChanged is raised even when the key was not present.
            parameters.Remove(key);
            RaiseParametersChanged();
        }

        /// <summary>
        /// load parameters from xml file
        /// </summary>
        /// <param name="logicnode"></param>
        public void FromXml(XmlElement logicnode)
        {
            XmlNodeList parameterNodes = logicnode.SelectNodes("parameter");

            foreach (XmlNode parameterNode in parameterNodes)
            {
                // Nodes lacking a type or key are skipped silently, as are unrecognised types in
                // the switch below.
                if (parameterNode.Attributes["type"] != null && parameterNode.Attributes["key"] != null)
                {
                    string key = parameterNode.Attributes["key"].Value;
                    string type = parameterNode.Attributes["type"].Value;
                    switch (type)
                    {
                        case "AssetRef":
                            // An AssetRef node must carry a pool attribute; assetid is optional.
                            AssetRef assetRef = new AssetRef(PoolManager.Instance.GetPool(parameterNode.Attributes["pool"].Value));
                            if (parameterNode.Attributes["assetid"] != null)
                            {
                                assetRef.AssetId = parameterNode.Attributes["assetid"].Value;
                            }
                            
                            // A duplicate key later in the XML replaces the earlier one.
                            this[key] = assetRef;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public void ToXml(XmlElement logicnode)
        {
            string[] keys = GetKeys();
            // Sorting the keys gives the same element order on every save, whatever the dictionary
            // order.
            Array.Sort(keys);
            foreach (string key in keys)
            {
                XmlElement pn = logicnode.OwnerDocument.CreateElement("parameter");
                pn.SetAttribute("key", key);

                string type = "";
                object p = parameters[key];
                if (p is AssetRef)
                {
                    type = "AssetRef";
                    pn.SetAttribute("pool", (p as AssetRef).Pool.Name);
                    pn.SetAttribute("assetid", (p as AssetRef).AssetId);
                }
                // A null value gets no type attribute, so FromXml skips that node on reload.
                if (type != "")
                {
                    pn.SetAttribute("type", type);
                }
                logicnode.AppendChild(pn);
            }
        }

        /// <summary>
        /// Copy parameters.
        /// Already existing keys in target won't be overwritten, but filled.
        /// </summary>
        /// <param name="target"></param>
        public void CopyTo(AssetLogicParametersCollection target)
        {
            foreach (KeyValuePair<string, AssetRef> pair in this.parameters)
            {
                // Keys already in the target keep their values. New ones get a new AssetRef built
                // from the source value.
                if (!target.parameters.ContainsKey(pair.Key))
                {
                    target.parameters.Add(pair.Key, new AssetRef(pair.Value));
                }
            }
            // Raised once, even if nothing was added; entries are added directly, so no per-key
            // events fire.
            target.RaiseParametersChanged();
        }
    }
}
