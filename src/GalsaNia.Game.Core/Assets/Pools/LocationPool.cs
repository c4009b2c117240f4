/*
 * Keeps Location assets and converts them to and from XML: a view3D child is kept as a raw node
 * and cloned back on save, and the posX and posY integers of view2D become Location2D. Each
 * location child becomes a LocationInfo. New assets are built and registered through
 * BuildNewAsset, and GetAssetsAtScene filters by scene id.
 */
using Pixelpracht.Geometry2D;
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class LocationPool: GenericAssetPool<Location>
    {
        public LocationPool(String name)
            : base(name)
        {
            
        }

        public override Asset CreateNew()
        {
            return BuildNewAsset("Location");
        }


        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            Location loc = new Location();
            loc.View3DNode = assetnode.SelectSingleNode("view3D");
            XmlElement view2Delem = (XmlElement)assetnode.SelectSingleNode("view2D");
            if (view2Delem != null)
            {
                // A missing posX or posY counts as 0, so a view2D with only posX="40" gives (40,
                // 0). Int32.Parse throws on text that is not a whole number.
                int x = 0;
                int y = 0;
                if (view2Delem.Attributes["posX"] != null)
                {
                    x = Int32.Parse(view2Delem.Attributes["posX"].Value);
                }
                if (view2Delem.Attributes["posY"] != null)
                {
                    y = Int32.Parse(view2Delem.Attributes["posY"].Value);
                }
                loc.Location2D = new Vector2D(x, y);
            }

            foreach (XmlElement locationElement in assetnode.SelectNodes("location"))
            {
                LocationInfo info = new LocationInfo();
                info.FromXml(locationElement);
                loc.Locations.Add(info);
            }

            return loc;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            Location loc = a as Location;
            if (loc.View3DNode != null)
            {
                // Clone appends a copy, so the stored node stays where it is.
                node.AppendChild(loc.View3DNode.Clone());
            }

            // view2D is always written, even for a location that was read without one.
            XmlElement view2D = node.OwnerDocument.CreateElement("view2D");
            view2D.SetAttribute("posX", "" + loc.Location2D.X);
            view2D.SetAttribute("posY", "" + loc.Location2D.Y);
            node.AppendChild(view2D);


            foreach (LocationInfo info in loc.Locations)
            {
                info.ToXml(node);
            }
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            Location loc = new Location();

            loc.Id = GetValidId(suggestedName);
            loc.Displayname = suggestedName;
            loc.Path = Filter.PathFilter;

            // Registering before returning means CreateNew hands back an asset already held by the
            // pool.
            AddAsset(loc);
            return loc;
        }

        public List<Location> GetAssetsAtScene(string sceneId)
        {
            List<Location> locations = new List<Location>();
            foreach (Location location in allAssets.Values)
            {
                List<LocationInfo> infos = location.Locations; 
                // Scene ids are compared by exact string equality. A location with several
                // matching entries is added once, and no match gives an empty list.
                if (infos.Exists(info => info.SceneId == sceneId))
                    locations.Add(location);
            }

            return locations;
        }
    }
}
