/*
 * Holds a scene id, a shot and a 2D position and pick size, and converts them to and from integer
 * XML attributes on a location element.
 */
using System;
using System.Xml;
using Pixelpracht.Geometry2D;

namespace GalsaNia.Game.Core.Assets
{
    public class LocationInfo
    {
        public string SceneId { get; set; }
        public string Shot { get; set; }
        public Vector2D Position { get; set; }
        public Vector2D PickSize { get; set; }

        public LocationInfo()
        {
            Position = new Vector2D(0.0, 0.0);
            // A fresh instance sits at the origin with a 40 by 40 pick area until FromXml or a
            // setter replaces these values.
            PickSize = new Vector2D(40.0, 40.0);
        }

        public void FromXml(XmlElement node)
        {
            SceneId = node.GetAttribute("scene");
            Shot = node.GetAttribute("shot");
            // GetAttribute yields an empty string for a missing attribute, so a missing or
            // non-integer posX, posY, width or height makes Int32.Parse throw.
            int posX = Int32.Parse(node.GetAttribute("posX"));
            int posY = Int32.Parse(node.GetAttribute("posY"));
            Position = new Vector2D(posX, posY);
            int width = Int32.Parse(node.GetAttribute("width"));
            int height = Int32.Parse(node.GetAttribute("height"));
            PickSize = new Vector2D(width, height);
        }

        public void ToXml(XmlElement node)
        {
            // FromXml reads the element it is given, but this method appends a new location child
            // to the given node, so the two calls take different elements.
            XmlElement locationnode = node.OwnerDocument.CreateElement("location");
            locationnode.SetAttribute("scene", SceneId);
            locationnode.SetAttribute("shot", Shot);
            locationnode.SetAttribute("posX", Position.X.ToString());
            locationnode.SetAttribute("posY", Position.Y.ToString());
            locationnode.SetAttribute("width", PickSize.X.ToString());
            locationnode.SetAttribute("height", PickSize.Y.ToString());
            node.AppendChild(locationnode);
        }
    }
}
