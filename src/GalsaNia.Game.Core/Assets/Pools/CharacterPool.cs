/*
 * a pool of character assets that reads and writes each character's xml form. AssetFromXml builds
 * a character from its attributes, an optional view2D element, its visualisations, its logic and
 * its topic references; visualisations are built by the factory passed to the constructor.
 * AssetToXml writes the same parts back, using the serializer. BuildNewAsset creates and adds a
 * fresh character. GetCharacterAtLocation filters the pool by each character's current location.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Pixelpracht.Drawing;
using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class CharacterPool : GenericAssetPool<Character>
    {
        /// <summary>
        /// status given to characters whose xml has no status attribute or an empty one.
        /// </summary>
        private string defaultStatus;

        public CharacterPool(string name, VisualisationFactory visFactory, VisualisationSerializer serializer, string defaultCharacterStatus)
            : base(name)
        {
            this.defaultStatus = defaultCharacterStatus;
            this.CreateVisualidationFromXml = visFactory;
            this.VisualisationToXml = serializer;
        }

        #region asset pool
        /// <summary>
        /// true for this pool, since characters carry logic that is loaded and saved with them.
        /// </summary>
        public override bool HasLogic
        {
            get
            {
                return true;
            }
        }

        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            Character chara = new Character();

            // the xml id is run through GetValidId before it is used.
            if (assetnode.Attributes["id"] != null)
                chara.Id = GetValidId(assetnode.Attributes["id"].Value);

            if (assetnode.Attributes["status"] != null)
                chara.Status = assetnode.Attributes["status"].Value;
            if (string.IsNullOrEmpty(chara.Status))
                chara.Status = this.defaultStatus;

            if (assetnode.Attributes["speechcolor"] != null)
            {
                string value = assetnode.Attributes["speechcolor"].Value;
                string[] values = value.Split(new char[] { ',' });
                // only "r,g,b" with components from 0 to 255 is accepted; for example "255,128,0"
                // becomes red 1.0, green about 0.502, blue 0 and alpha 1. Any other number of
                // parts throws.
                if (values.Length == 3)
                {
                    //RGB value spec
                    chara.SpeechColor = new Pixelpracht.Drawing.Color(double.Parse(values[0]) / 255.0, double.Parse(values[1]) / 255.0, double.Parse(values[2]) / 255.0, 1.0);
                }
                else
                    throw new Exception("named colors are no longer supported");
                    
            }

            var obj = assetnode.SelectSingleNode("view2D");

            if (obj != null)
            {
                if (obj.Attributes["picklayer"] != null)
                    chara.PickLayer = int.Parse(obj.Attributes["picklayer"].Value);
                // sizeX and sizeY are required once view2D exists, and a missing one throws; the
                // offset is set only when both offsetX and offsetY are present.
                chara.PickSize = new Vector2D(int.Parse(obj.Attributes["sizeX"].Value), int.Parse(obj.Attributes["sizeY"].Value));
                if ((obj.Attributes["offsetX"] != null) && (obj.Attributes["offsetY"] != null))
                    chara.ImageOffset = new Vector2D(int.Parse(obj.Attributes["offsetX"].Value), int.Parse(obj.Attributes["offsetY"].Value));
            }


            XmlNodeList visualisationNodes = assetnode.SelectNodes("visualisations/visualisation");
               
            // visualisation nodes without an id attribute are skipped.
            chara.Visualisations.Clear();
            foreach (XmlNode node in visualisationNodes)
            {
                if (node.Attributes["id"] != null)
                {
                    Visualisation vis = CreateVisualidationFromXml(node);
                    chara.Visualisations.Add(vis);
                }
            }

            System.Xml.XmlElement logNode = assetnode.SelectSingleNode("logic") as System.Xml.XmlElement;

            if (logNode != null)
            {
                // the logic is pointed at this character before it reads its xml.
                chara.Logic.ControlledAsset = chara;
                chara.Logic.FromXml(logNode, loader, importAsGlobal);
            }

            // each topic goes through AddTopic, so duplicate topicref values collapse into one
            // reference and each resolvable topic gets this character as owner.
            XmlNodeList topicsNodes = assetnode.SelectNodes("topics/topic");
            if (topicsNodes != null)
            {
                foreach (XmlNode node in topicsNodes)
                {
                    if (node.Attributes["topicref"] != null)
                    {
                        chara.AddTopic(node.Attributes["topicref"].Value);
                    }
                }
            }
            return chara;
        }

        private VisualisationFactory CreateVisualidationFromXml;

        private VisualisationSerializer VisualisationToXml;

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            Character chara = a as Character;

            // the speech color components are scaled back to 0 to 255 and truncated, so 1.0 is
            // written as 255 and 0.5 as 127.
            XmlDocument doc = node.OwnerDocument;
            // speech color
            node.SetAttribute("speechcolor", string.Format("{0},{1},{2}", ((int)(chara.SpeechColor.Red*255.0)), ((int)(chara.SpeechColor.Green * 255.0)), ((int)(chara.SpeechColor.Blue * 255.0))) );
            
            // status
            if (!string.IsNullOrEmpty(chara.Status))
                node.SetAttribute("status", chara.Status);

            Vector2D size = chara.PickSize;
            // view2D is written only for a non-zero pick size, and the offset only when it is
            // non-zero, which matches the optional reading in AssetFromXml.
            if (size.Length > 0)
            {
                XmlElement obj = doc.CreateElement("view2D");
                obj.SetAttribute("picklayer", chara.PickLayer.ToString());
                obj.SetAttribute("sizeX", chara.PickSize.X.ToString());
                obj.SetAttribute("sizeY", chara.PickSize.Y.ToString());
                if (chara.ImageOffset.Length > 0)
                {
                    obj.SetAttribute("offsetX", chara.ImageOffset.X.ToString());
                    obj.SetAttribute("offsetY", chara.ImageOffset.Y.ToString());
                }
                node.AppendChild(obj);
            }

            // the visualisations, logic and topics elements are written even when empty.
            XmlElement visNode = doc.CreateElement("visualisations");
            foreach (Visualisation vis in chara.Visualisations)
            {
                XmlElement visChild = doc.CreateElement("visualisation");
                VisualisationToXml(vis, visChild);
                visNode.AppendChild(visChild);
            }
            node.AppendChild(visNode);
            {
                XmlElement logicNode = doc.CreateElement("logic");
                chara.Logic.ToXml(logicNode);
                node.AppendChild(logicNode);

                XmlElement topicsNode = doc.CreateElement("topics");
                // topic references are written by id, including ones whose topic does not resolve.
                foreach (AssetRef refer in chara.GetAllTopics())
                {
                    XmlElement topicNode = doc.CreateElement("topic");
                    topicNode.SetAttribute("topicref", refer.AssetId);
                    topicsNode.AppendChild(topicNode);
                }
                node.AppendChild(topicsNode);
            }
        }

        public override Asset CreateNew()
        {
            return BuildNewAsset("Character");
        }
        /// <summary>
        /// the new character is added to the pool before its logic is pointed at it; its path is
        /// taken from Filter.PathFilter.
        /// </summary>
        protected override Asset BuildNewAsset(string suggestedName)
        {
            Character chara = new Character();
            chara.Id = GetValidId(suggestedName);
            chara.Displayname = suggestedName;
            chara.Path = Filter.PathFilter;
            this.AddAsset(chara);
            chara.Logic.ControlledAsset = chara;
            return chara;
        }

        /// <summary>
        /// returns a list of all characters whose current location is in the given scene and shot
        /// </summary>
        /// <param name="sceneId">the scene id</param>
        /// <param name="shot">the shot</param>
        /// <returns>a list of characters</returns>
        public List<Character> GetCharacterAtLocation(string sceneId, string shot)
        {
            List<Character> chars = new List<Character>();
            var locPool = Pools.PoolManager.Instance.GetPool<LocationPool>();
            // characters whose current location id does not resolve to a Location are left out.
            foreach (Character chara in this.GetAssets())
            {
                Location loc = locPool.GetAssetById(chara.CurrentState.CurrentLocation) as Location;

                if ((loc != null) && (loc.HasLocation(sceneId, shot)))
                    chars.Add(chara);
            }
            return chars;
        }
        #endregion asset pool
    }
}
