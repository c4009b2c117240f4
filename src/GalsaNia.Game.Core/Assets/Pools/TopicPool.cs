/*
 * Pool of Topic assets that reports it has logic. It gives each topic two system properties:
 * SpokenCount, a number starting at 0, and Active, a boolean starting false. Loading creates a
 * Topic, applies a valid id made from the id attribute when one is present, and then lets the
 * topic read the rest of the node. Saving passes the element to the topic's own ToXml.
 */
using System;
using System.Xml;
using System.IO;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class TopicPool : GenericAssetPool<Topic>
    {
        public TopicPool(string name)
            : base(name)
        {
        }

        public override bool HasLogic
        {
            get
            {
                return true;
            }
        }

        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            Topic topic = new Topic();
            // Without an id attribute, the topic keeps whatever Id it already has. The id is set
            // before topic.FromXml runs.
            if (assetnode.Attributes["id"] != null)
            {
                topic.Id = GetValidId(assetnode.Attributes["id"].Value);
            }
            topic.FromXml(assetnode, loader, importAsGlobal);

            return topic;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            // Expects a Topic. Any other asset leaves t null, and the next line throws.
            Topic t = a as Topic;
            t.ToXml(node);
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            Topic newAsset = new Topic();
            // GetValidId turns the suggested name into the id, while Displayname keeps the name
            // exactly as given. The new topic takes the filter's current path.
            newAsset.Id = GetValidId(suggestedName);
            newAsset.Displayname = suggestedName;
            newAsset.Path = Filter.PathFilter;
            AddAsset(newAsset);

            // The topic is already in the pool when its logic is pointed back at it as the
            // controlled asset.
            newAsset.Logic.ControlledAsset = newAsset;

            return newAsset;
        }

        public override void SetSystemProperties(AssetLogicPropertiesCollection properties)
        {
            properties.AddSystemProperty(AssetPropertyDatatype.Number, "SpokenCount", (float)0);
            properties.AddSystemProperty(AssetPropertyDatatype.Boolean, "Active", (bool)false);
        }
    }
}
