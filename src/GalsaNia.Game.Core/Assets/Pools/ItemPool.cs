using System;
using System.Collections.Generic;
using System.Xml;
using Pixelpracht.Geometry2D;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// Pool for referencing item assets
    /// </summary>
    public class ItemPool : GenericAssetPool<ItemAsset>
    {
        /// <summary>
        /// Value to indicate if this pool supports logic
        /// </summary>
        public override bool HasLogic
        {
            // Item assets carry logic, so this pool always reports logic support.
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Creates a new pool for item assets
        /// </summary>
        /// <param name="name">the name of this pool</param>
        /// <param name="visFactory">the function for creating visualisations from xml data</param>
        public ItemPool(string name, VisualisationFactory visFactory, VisualisationSerializer serializer, string defaultItemStatus)
            : base(name)
        {
            defaultStatus = defaultItemStatus;
            CreateVisualidationFromXml = visFactory;
            VisualisationToXml = serializer;
        }


        /// <summary>
        /// Creates a asset item from the given xml-node.
        /// </summary>
        /// <param name="assetnode">xml-node to process</param>
        /// <param name="loader">provides methods to access assets that might be referenced
        ///                      from xml node </param>
        /// <param name="importAsGlobal">indicates whether the loaded assets references to other assets will
        ///                              be local or global. local-references are assets that are located
        ///                              exactly at the path described by this node's id</param>
        /// <returns>the newly created asset item</returns>
        protected override Asset AssetFromXml(System.Xml.XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            ItemAsset item = new ItemAsset();

            // id
            if (assetnode.Attributes["id"] != null)
            {
                item.Id = GetValidId(assetnode.Attributes["id"].Value);
            }

            // status
            if (assetnode.Attributes["status"] != null)
            {
                item.Status = assetnode.Attributes["status"].Value;
            }
            // A missing or empty status attribute falls back to the pool default, so an item never
            // leaves this method with an empty status while a non-empty default was given.
            if (String.IsNullOrEmpty(item.Status))
            {
                item.Status = defaultStatus;
            }

            // view2d
            XmlNode view = assetnode.SelectSingleNode("view2D");
            if (view != null)
            {
                if (view.Attributes["picklayer"] != null)
                {
                    item.PickLayer = Int32.Parse(view.Attributes["picklayer"].Value);
                }
                // sizeX and sizeY are required whenever a view2D node exists: a missing attribute
                // throws during load, and Int32.Parse throws on any non-integer text.
                item.PickSize = new Vector2D(
                                 Int32.Parse(view.Attributes["sizeX"].Value),
                                 Int32.Parse(view.Attributes["sizeY"].Value));

                // The offset is applied only when both coordinates are present; otherwise
                // ImageOffset keeps the value ItemAsset gives it.
                if (view.Attributes["offsetX"] != null && view.Attributes["offsetY"] != null)
                {
                    item.ImageOffset = new Vector2D(Int32.Parse(view.Attributes["offsetX"].Value),
                                                 Int32.Parse(view.Attributes["offsetY"].Value));
                }
            }

            // visualisations
            XmlNodeList nodelist = assetnode.SelectNodes("visualisations/visualisation");
            // Cleared first so the list holds only the visualisations read from this node.
            item.Visualisations.Clear();
            Visualisation vis;
            foreach (XmlNode visnode in nodelist)
            {
                // Visualisation nodes without an id attribute are skipped silently rather than
                // rejected.
                if (visnode.Attributes["id"] != null)
                {
                    vis = CreateVisualidationFromXml(visnode);
                    item.Visualisations.Add(vis);
                }
            }


            // logic
            XmlElement logicnode = assetnode.SelectSingleNode("logic") as XmlElement;
            // The back reference is set whether or not a logic node exists, and before FromXml
            // runs.
            item.Logic.ControlledAsset = item;
            if (logicnode != null)
            {
                item.Logic.FromXml(logicnode, loader, importAsGlobal);
            }


            return item;
        }
        /// <summary>
        /// Creates XML from the given item asset and adds it to the given XmlElement.
        /// </summary>
        /// <param name="node">node to add to</param>
        /// <param name="loader">provides methods to lookup assets referenced by a. 
        ///                      In this case all referenced assets are converted to
        ///                      use global id's, as this node will not stored at
        ///                      the item assets destination path</param>
        /// <param name="a">asset to save</param>
        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {

            ItemAsset item = a as ItemAsset;
            System.Xml.XmlDocument doc = node.OwnerDocument;

            // status
            if (!String.IsNullOrEmpty(item.Status))
            {
                node.SetAttribute("status", item.Status);
            }


            // view2d
            if(item.PickSize.Length > 0)
            {
                XmlElement viewnode = doc.CreateElement("view2D");
                // picklayer is always written here, although loading treats it as optional.
                viewnode.SetAttribute("picklayer", item.PickLayer.ToString());
                viewnode.SetAttribute("sizeX", item.PickSize.X.ToString());
                viewnode.SetAttribute("sizeY", item.PickSize.Y.ToString());
                // A zero-length offset is omitted, which loading reads back as "no offset given".
                if (item.ImageOffset.Length > 0)
                {
                    viewnode.SetAttribute("offsetX", item.ImageOffset.X.ToString());
                    viewnode.SetAttribute("offsetY", item.ImageOffset.Y.ToString());
                }

                node.AppendChild(viewnode);
            }

            // visualisations
            XmlElement visualisationsnode = doc.CreateElement("visualisations");
            XmlElement visnode;
            foreach (Visualisation v in item.Visualisations)
            {
                visnode = doc.CreateElement("visualisation");
                VisualisationToXml(v, visnode);
                visualisationsnode.AppendChild(visnode);
            }
            node.AppendChild(visualisationsnode);


            // logic
            XmlElement logicnode = doc.CreateElement("logic");
            item.Logic.ToXml(logicnode);
            node.AppendChild(logicnode);
        }

        /// <summary>
        /// Creates a new item asset.
        /// </summary>
        /// <returns>the new item asset</returns>
        public override Asset CreateNew()
        {
            return BuildNewAsset("item");
        }

        #region more creation stuff

        protected override Asset BuildNewAsset(string suggestedName)
        {
            ItemAsset asset = new ItemAsset();
            asset.Id = GetValidId(suggestedName);
            asset.Displayname = suggestedName;
            // A new item is placed at the path the pool filter currently selects.
            asset.Path = Filter.PathFilter;
            AddAsset(asset);
            // Set after AddAsset, so the item is already in the pool when its logic gets the back
            // reference.
            asset.Logic.ControlledAsset = asset;
            return asset;
        }

        #endregion

        /// <summary>
        /// Returns each asset in the pool which is located on the specified scene/shot
        /// </summary>
        /// <param name="sceneId">the id of the scene to check</param>
        /// <param name="shot">the shot of the scene to check</param>
        /// <returns>a list of assets</returns>
        /// <remarks>
        /// Each asset in the pool is enumerated, so this method could be quite expensive
        /// when the pool contains many assets.
        /// </remarks>
        public List<ItemAsset> GetItemsAtLocation(string sceneId, string shot)
        {
            List<ItemAsset> list = new List<ItemAsset>();
            LocationPool locPool = PoolManager.Instance.GetPool<LocationPool>() as LocationPool;
            ItemAsset asset;
            Location currloc;
            foreach (Asset a in GetAssets())
            {
                asset = a as ItemAsset;
                // Items whose current location id does not resolve to a Location in the location
                // pool are left out of the result.
                currloc = locPool.GetAssetById(asset.CurrentState.CurrentLocation) as Location;
                if (currloc != null && currloc.HasLocation(sceneId, shot))
                {
                    list.Add(asset);
                }
            }
            return list;
        }

        private string defaultStatus;
        /// <summary>
        /// Method to use as a constructor for creating a new Visualisation from an xml node.
        /// </summary>
        private VisualisationFactory CreateVisualidationFromXml; 
        /// <summary>
        /// Method to use to generate the XML representation from a (non ISerializable due to platform interoperability) 
        /// Visualisation instance
        /// </summary>
        private VisualisationSerializer VisualisationToXml;


        /// <summary>
        /// Gets the string representation of this pool
        /// </summary>
        public override string ToString()
        {
            // Returns a fixed name that does not depend on the name passed to the constructor.
            return "ItemPool";
        }
    }
}
