/*
 * Reads and writes spoken text assets of a pool as XML. The text lives in a content child element,
 * and the speaker, direction, comment, speech file id and status are optional attributes. Loading
 * leaves any missing part at the asset's default, and saving writes only the parts that have a
 * value. New assets get an id made valid from the suggested name and are placed under the pool
 * filter's path.
 */
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// This pool manages spoken texts:
    /// &lt;asset id speakerref direction comment speechFileId status&gt;&lt;content&gt;text&lt;/content&gt;&lt;/asset&gt;
    /// </summary>
    public class SpokenTextPool : GenericAssetPool<SpokenTextAsset>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SpokenTextPool(string name) : base(name)
        {
        }

        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            SpokenTextAsset asset = new SpokenTextAsset();
            // Only the first text node inside the content element is taken; without one, Content
            // keeps its default.
            XmlText text = assetnode.SelectSingleNode("content/text()") as XmlText;
            if (text != null)
            {
                asset.Content = BaseAssetPool.ReplaceInvalidCharacters(text.Value);
            }
            if (assetnode.Attributes["speakerref"] != null)
            {
                asset.Speaker.AssetId = assetnode.Attributes["speakerref"].Value;
            }
            if (assetnode.Attributes["direction"] != null)
            {
                asset.Direction = assetnode.Attributes["direction"].Value;
            }
            if (assetnode.Attributes["comment"] != null)
            {
                asset.Comment = assetnode.Attributes["comment"].Value;
            }
            if (assetnode.Attributes["speechFileId"] != null)
            {
                asset.SpeechFileId = assetnode.Attributes["speechFileId"].Value;
            }
            if (assetnode.Attributes["status"] != null)
            {
                asset.Status = assetnode.Attributes["status"].Value;
            }
            return asset;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            SpokenTextAsset asset = a as SpokenTextAsset;

            // Content is checked only for null, so an empty string still produces a content
            // element, while the attributes below are skipped when they are null or empty.
            if (asset.Content != null)
            {
                XmlElement content_node = node.OwnerDocument.CreateElement("content");
                content_node.AppendChild(node.OwnerDocument.CreateTextNode(asset.Content));
                node.AppendChild(content_node);
            }
            if (!string.IsNullOrEmpty(asset.Speaker.AssetId))
            {
                node.SetAttribute("speakerref", asset.Speaker.AssetId);
            }
            if (!string.IsNullOrEmpty(asset.Direction))
            {
                node.SetAttribute("direction", asset.Direction);
            }
            if (!string.IsNullOrEmpty(asset.Comment))
            {
                node.SetAttribute("comment", asset.Comment);
            }
            if (!string.IsNullOrEmpty(asset.SpeechFileId))
            {
                node.SetAttribute("speechFileId", asset.SpeechFileId);
            }
            if (!string.IsNullOrEmpty(asset.Status))
            {
                node.SetAttribute("status", asset.Status);
            }
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            SpokenTextAsset newAsset = new SpokenTextAsset();
            // The id comes from GetValidId while the display name keeps the suggested name
            // unchanged, so the two can differ.
            newAsset.Id = GetValidId(suggestedName);
            newAsset.Displayname = suggestedName;
            // PathFilter is never null, since its setter turns null into an empty string, and it
            // is used whether or not the path filter is active, so the new asset's path is empty
            // when no path was set.
            newAsset.Path = Filter.PathFilter;
            // AddAsset registers the new asset in the pool before it is handed back to the caller.
            AddAsset(newAsset);
            return newAsset;
        }
    }
}
