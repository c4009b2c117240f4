/*
 * Stores a savegame's metadata and game state in an XML document whose root element is "savegame".
 * The constructors either build an empty root or adopt a parsed document. Every property then
 * reads or writes through an XmlHelper wrapped around that root. The version, type,
 * episode-complete flag and targeted episode are attributes; name, episode, chapter, creation time
 * and play time are child element text; the game state is a whole child element. GetData
 * serializes the document to bytes, and the byte-array constructor parses that form back.
 */
using System;
using System.Xml;
using System.IO;

 //<UNITY>

 using UnityEngine;
 using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Savegame {
    public class XmlSavegameItem : AbstractSavegameItem {

        /// <summary>
        /// Wraps the savegame root element, and every property goes through it.
        /// </summary>
        private XmlHelper xml;

        public XmlDocument Document {
            get { return xml.Document; }
        }

        /// <summary>
        /// Fresh document with an empty root; Filename stays unset.
        /// </summary>
        public XmlSavegameItem() {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("savegame");
            doc.AppendChild(root);
            xml = new XmlHelper(root);
        }

        public XmlSavegameItem(string filename) {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("savegame");
            doc.AppendChild(root);
            xml = new XmlHelper(root);
            // Same empty root as the parameterless constructor, but with the filename recorded.
            Filename = filename;
        }

        public XmlSavegameItem(XmlDocument doc, string filename) {

            // The document's top element must be named "savegame", otherwise construction throws.
            XmlElement root = doc.SelectSingleNode("savegame") as XmlElement;
            if(root == null)
                throw new Exception("Invalid Savegame structure");
            xml = new XmlHelper(root);
            Filename = filename;
        }

        public XmlSavegameItem(byte[] data, string filename) {

            Debug.Log("createing xml doc!");

            XmlDocument doc = new XmlDocument();
            // External resources referenced by the data, such as DTDs, are not resolved while
            // loading.
            doc.XmlResolver = null;

            Debug.Log("create stream");
            using (MemoryStream ms = new MemoryStream(data, false)) {
                Debug.Log("loading stream");
                // XmlDocument.Load throws on malformed XML, so no item is constructed from such
                // data.
                doc.Load(ms);
                ms.Close();
            }

            Debug.Log("create xml helper!");

            xml = new XmlHelper(doc.SelectSingleNode("savegame") as XmlElement);

            Debug.Log("setting filename!");
            Filename = filename;
        }

        #region AbstractSavegameItem

        public override string Version {
            // A missing attribute reads as an empty string; targetedEpisode behaves the same way.
            get { return xml.GetAttribute("version", ""); }
            set { xml.SetAttribute("version", value); }
        }

        public override SavegameType Type {
            // A missing attribute reads as SavegameType.Default, and a missing episodeComplete
            // reads as false.
            get { return xml.GetAttribute<SavegameType>("type", SavegameType.Default); }
            set { xml.SetAttribute("type", value); }
        }

        public override bool EpisodeCompleteSavegame {
            get { return xml.GetAttribute<bool>("episodeComplete", false); }
            set { xml.SetAttribute("episodeComplete", value); }
        }

        public override string TargetedEpisode {
            get { return xml.GetAttribute("targetedEpisode", ""); }
            set { xml.SetAttribute("targetedEpisode", value); }
        }

        public override string Name {
            get {
                var xmlHelper = xml.GetChildNode("name");
                // Getters give an empty string when the child element is absent; setters create it
                // on first write.
                return (xmlHelper != null) ? xmlHelper.GetText() : "";
            }
            set {
                var xmlHelper = xml.GetOrCreateChildNode("name");
                xmlHelper.SetText(value);
            }
        }

        public override string Episode {
            get {
                var xmlHelper = xml.GetChildNode("episode");
                return (xmlHelper != null) ? xmlHelper.GetText() : "";
            }
            set {
                var xmlHelper = xml.GetOrCreateChildNode("episode");
                xmlHelper.SetText(value);
            }
        }

        public override string Chapter {
            get {
                var xmlHelper = xml.GetChildNode("chapter");
                return (xmlHelper != null) ? xmlHelper.GetText() : "";
            }
            set {
                var xmlHelper = xml.GetOrCreateChildNode("chapter");
                xmlHelper.SetText(value);
            }
        }

        public override DateTime CreationDateTime {
            get {
                var xmlHelper = xml.GetChildNode("creationdatetime");
                // An absent element reads as a default DateTime, and TimePlayed likewise gives a
                // zero TimeSpan, rather than failing.
                return (xmlHelper != null) ? xmlHelper.GetDateTime() : new DateTime();
            }
            set {
                var xmlHelper = xml.GetOrCreateChildNode("creationdatetime");
                xmlHelper.SetDateTime(value);
            }
        }

        public override TimeSpan TimePlayed {
            get {
                var xmlHelper = xml.GetChildNode("timeplayed");
                return (xmlHelper != null) ? xmlHelper.GetTimeSpan() : new TimeSpan();
            }
            set {
                var xmlHelper = xml.GetOrCreateChildNode("timeplayed");
                xmlHelper.SetTimeSpan(value);
            }
        }

        public override XmlElement Gamestate {
            get {
                return xml.GetElement("gamestate");
            }
            set {
                // The existing gamestate element is removed first so the import does not leave the
                // old one beside the new one.
                XmlElement oldNode = xml.GetElement("gamestate");
                if(oldNode != null)
                    oldNode.ParentNode.RemoveChild(oldNode);
                xml.ImportElement(value);
            }
        }

        public override byte[] GetData() {
            using(MemoryStream ms = new MemoryStream()) {
                // Saves the whole owning document, not just the root element.
                Document.Save(ms);
                return ms.ToArray();
            }
        }

        #endregion AbstractSavegameItem

    }
}
//</UNITY>
