/*
 * Reads and writes minigame assets as XML: loading gathers the text of each possibleevent child
 * into the Events array and turns an optional view2D child into the Background through the factory
 * delegate passed to the constructor, while saving emits the same possibleevent elements and a
 * view2D element filled by the serializer delegate. New minigames are created through
 * BuildNewAsset, which gives them an id from GetValidId, the current filter path, and registers
 * them in the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace GalsaNia.Game.Core.Assets.Pools
{

    /// <summary>
    /// This pool manages minigames.
    /// </summary>
	public class MinigamePool : GenericAssetPool<Minigame>
	{

        /// <summary>
        /// Called with the view2D node to build the minigame background; set once in the
        /// constructor.
        /// </summary>
        private VisualisationFactory CreateVisualidationFromXml;

        /// <summary>
        /// Called with the background and an empty view2D element to write the background into it.
        /// </summary>
        private VisualisationSerializer VisualisationToXml;


        /// <summary>
        /// Constructor
        /// </summary>
        public MinigamePool(string name, VisualisationFactory visFactory, VisualisationSerializer serializer) : base(name)
        {
            CreateVisualidationFromXml = visFactory;
            VisualisationToXml = serializer;
        }

        /// <summary>
        /// Create Minigame-asset, adding all fields.
        /// </summary>
        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            Minigame minigame = new Minigame();
            List<string> events = new List<string>();


            // Events?
            XmlNodeList events_nodes = assetnode.SelectNodes("possibleevent");
            foreach (XmlNode node in events_nodes)
            {
                // Only a text first child counts, so an empty possibleevent element, or one whose
                // first child is not a text node, adds no event.
                if (node.FirstChild is XmlText)
                {
                    events.Add((node.FirstChild as XmlText).Value);
                }
            }
            

            // Background
            XmlNode node_view2d = assetnode.SelectSingleNode("view2D");
            // Without a view2D node the Background keeps the default of a new Minigame.
            if (node_view2d != null)
            {
                minigame.Background = CreateVisualidationFromXml(node_view2d);
            }


            // Events to Array
            minigame.Events = events.ToArray();

            return minigame;
        }

        /// <summary>
        /// Create the Xml-tags with the values of the minigame.
        /// </summary>
        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            XmlDocument doc = node.OwnerDocument;
            // The asset must be a Minigame; otherwise the cast yields null and the accesses below
            // throw.
            Minigame minigame = a as Minigame;


            // Events
            if (minigame.Events != null)
            {
                foreach (string evt in minigame.Events)
                {
                    XmlElement evt_node = doc.CreateElement("possibleevent");
                    evt_node.AppendChild(doc.CreateTextNode(evt));
                    node.AppendChild(evt_node);
                }
            }


            // Background
            XmlElement node_view2d = doc.CreateElement("view2D");
            // The view2D element is appended on every save, even when Background is null, and
            // whatever Background holds is handed to the serializer delegate.
            node.AppendChild(node_view2d);
            VisualisationToXml(minigame.Background, node_view2d);
        }


        public override Asset CreateNew()
        {
            return BuildNewAsset("Minigame");
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            Minigame newAsset = new Minigame();
            // The suggested name goes through GetValidId, so the id can differ from the display
            // name set next.
            newAsset.Id = GetValidId(suggestedName);
            newAsset.Displayname = suggestedName;
            newAsset.Path = Filter.PathFilter;
            AddAsset(newAsset);
            return newAsset;
        }
	}
}
