/*
 * Links one property of a referenced asset to an event on the owning logic. When PropertyChanged
 * is called, the listener sends its event to OwnerLogic with the new value. FromXml and ToXml use
 * the same three attributes, assetref, property and event, so a saved listener loads back into the
 * same fields.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets
{
    public class AssetLogicListener
    {
        public AssetLogic OwnerLogic { get;set;}

        public AssetRef Asset { get; set; }

        public string Property { get; set; }

        public string Event { get; set; }

        public AssetLogicListener(AssetLogic ownerLogic)
        {
            OwnerLogic = ownerLogic;
        }

        public void FromXml(XmlElement element)
        {
            // A missing assetref, property or event attribute makes the indexer return null, and
            // the .Value read then throws NullReferenceException.
            string assetid = element.Attributes["assetref"].Value;
            // The pool is found from the id first, so the reference is bound to the pool that
            // holds that id before AssetId is stored on it.
            Asset = new AssetRef(Pools.PoolManager.Instance.GetPoolByAssetId(assetid));
            Asset.AssetId = assetid;
            Property = element.Attributes["property"].Value;
            Event = element.Attributes["event"].Value;
        }

        public void ToXml(XmlElement element)
        {
            element.SetAttribute("assetref", Asset.AssetId);
            element.SetAttribute("property", Property);
            element.SetAttribute("event", Event);
        }

        public void PropertyChanged(object newValue)
        {
            // Does nothing when there is no owner or when the event name is null or empty.
            if (OwnerLogic != null && !String.IsNullOrEmpty(Event))
            {
                OwnerLogic.Send(Event, newValue);
            }
        }

        public override string ToString()
        {
            // When the reference does not resolve, the raw id is shown instead of the display
            // name.
            if (Asset.ReferencedAsset != null)
            {
                return Asset.ReferencedAsset.Displayname + " -> " + Property;
            }
            else
            {
                return Asset.AssetId + " -> " + Property;
            }
        }
    }
}
