/*
 * Stores text assets as XML, with the text in a content element and a status attribute that falls
 * back to a default status when missing or empty. The packed export also writes every asset's id
 * and content into a separate CSV table, and FromCsv reads such semicolon-separated rows back into
 * the pool. GetWordCount adds up CountWords over all assets or only the filtered ones.
 */
using System.IO;
using System.Xml;
using GalsaNia.Game.Core.Util;
using LumenWorks.Framework.IO.Csv;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// This pool manages texts.
    /// </summary>
    public class TextPool : GenericAssetPool<TextAsset>
    {

        /// <summary>
        /// if the status does not specify a specific status, this one is used
        /// </summary>
        private string defaultStatusString;


        /// <summary>
        /// Constructor
        /// </summary>
        public TextPool(string name, string defaultStatus):base(name)
        {
            // Applied at load time to any asset whose status attribute is missing or empty.
            defaultStatusString = defaultStatus;
        }

        
        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            TextAsset asset = new TextAsset();
            XmlText text = assetnode.SelectSingleNode("content/text()") as XmlText;
            if (text != null)
            {
                // Content stays unset when the content element has no matching text node.
                asset.Content = BaseAssetPool.ReplaceInvalidCharacters(text.Value);
            }

            // get status
            if (assetnode.Attributes["status"] != null)
            {
                asset.Status = assetnode.Attributes["status"].Value;
            }
            // Covers both a missing attribute and status="": either way the asset gets
            // defaultStatusString.
            if (string.IsNullOrEmpty(asset.Status))
            {
                asset.Status = defaultStatusString;
            }

            return asset;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            TextAsset asset = a as TextAsset;

            // A null Content writes no content element, so reloading leaves Content unset again.
            if (asset.Content != null)
            {
                XmlElement content_node = node.OwnerDocument.CreateElement("content");
                content_node.AppendChild(node.OwnerDocument.CreateTextNode(asset.Content));
                node.AppendChild(content_node);
            }

            // An empty status is not written; on load it therefore becomes the default status.
            if (!string.IsNullOrEmpty(asset.Status))
            {
                node.SetAttribute("status", asset.Status);
            }
        }

        public override void ToPackedXml(AbstractAssetLoader loader)
        {
            // The base class writes the XML first; the CSV table then gets one line per asset in
            // allAssets, not just the filtered ones.
            base.ToPackedXml(loader);


            // CSV TABLE SAVE
            CsvFile csvFile = new CsvFile();
            foreach (TextAsset textAsset in allAssets.Values)
            {
                csvFile.AddLine(textAsset.Id, textAsset.Content);
            }

            {
                TextWriter stream = loader.CreateTextAsset("", "texts", "csv");
                csvFile.WriteTo(stream);
                stream.Close();
            }
        }

        public override bool FromCsv(TextReader file, bool global)
        {

            // false means the first row is data, not a header; column 0 is the id and column 1 the
            // content.
            CsvReader reader = new CsvReader(file, false, ';');
            while (reader.ReadNextRecord())
            {
                TextAsset asset = new TextAsset();
                asset.Id = reader[0];
                asset.Content = BaseAssetPool.ReplaceInvalidCharacters(reader[1]);
                // Rows skip GetValidId and AddAsset, so ids are stored exactly as read; the method
                // returns true once the reader runs out of records.
                allAssets.Add(asset.Id, asset);
            }

            return true;
        }

        public override Asset CreateNew()
        {
            return BuildNewAsset("Text");
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            TextAsset newAsset = new TextAsset();
            newAsset.Id = GetValidId(suggestedName);
            newAsset.Displayname = suggestedName;
            newAsset.Path = Filter.PathFilter;
            AddAsset(newAsset);
            return newAsset;
        }
        
        public int GetWordCount(bool filtered)
        {
            // Get assets
            Asset[] assets = null;
            if (filtered)
            {
                assets = this.GetFilteredAssets();
            }
            else
            {
                assets = this.GetAssets();
            }

            // Count words
            int sum = 0;
            foreach (Asset a in assets)
            {
                // Each asset is cast to TextAsset; a null Content contributes 0.
                sum = sum + TextPool.CountWords((a as TextAsset).Content);
            }
            return sum;
        }
        public static int CountWords(string s)
        {
            if (s == null)
            {
                return 0;
            }
            // The count is the number of pieces, empty ones included: "a  b" gives 3, "" gives 1,
            // "a\r\nb" gives 2 and "a\nb" gives 1, since '\n' is not a separator.
            return s.Split(new char[] { ' ', '\t', '\r' }).Length;
        }
    }
}
