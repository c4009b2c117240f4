using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace GalsaNia.Game.Core
{
    /// <summary>
    /// Provides methods to import and export assetfiles.
    /// Different loaders may handle different loading/saving media,
    /// e.g. assets stored in the application's resources, assets saved
    /// as individual .xml files in a folder, or assets stored
    /// in databases.
    /// </summary>
    public abstract class AbstractAssetLoader
    {
        protected AbstractAssetLoader()
        {
        }

        public abstract System.IO.TextReader GetTextAsset(string category, string id, string extension = "xml");

        public abstract System.Xml.XmlDocument GetAsset(string category, string id, string extension = "xml", System.Xml.XmlDocument doc = null);

        public abstract List<System.Xml.XmlDocument> GetAssets(string category);

        public abstract System.IO.TextWriter CreateTextAsset(string category, string id, string extension = "xml");

        public abstract void SaveAsset(XmlDocument doc, string category, string id, string extension = "xml");

        /// <summary>
        /// Unlike the other save and load members, this takes no extension, so the backup's file
        /// type is left to the derived loader.
        /// </summary>
        public abstract void SaveBackupAsset(XmlDocument doc, string category, string id);

        public abstract void DeleteAsset(string category, string id, string extension = "xml");

        /// <summary>
        /// Returns null unless a derived loader overrides it, so callers must handle a missing
        /// path.
        /// </summary>
        public virtual string GetFilePath()
        {
            return null;
        }
    }
}
