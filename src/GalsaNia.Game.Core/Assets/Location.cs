using System;
using System.Collections.Generic;
using System.Linq;

using Pixelpracht.Geometry2D;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Scripting;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A location is a special kind of asset representing an instance. Location instances
    /// are responsible for a location on the world (i.e which are specially used together 
    /// with the 3 dimensional android map above our location.android map)
    /// A location is registered in the geodata with a unique id and an instance where this
    /// position is valid. This is mainly used when extracting our location in the 3d android map
    /// in our location tool.
    /// </summary>
    public class Location : Asset
    {
        // 2 dimensional vector where this location is placed in the world
        Vector2D location;

        /// <summary>
        /// One entry per scene/shot pair as long as entries are added only through SetPosition or
        /// SetPickSize, because both reuse an existing entry before creating one. Lookups return
        /// the first match.
        /// </summary>
        List<LocationInfo> locations;

        // Getter and setter for this 2-dimensional vector
        public Vector2D Location2D
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Getter and Setter for all locations where this asset is used
        /// i.e. position and pickSize for each scene/shot, where this 
        /// location asset instance is used
        /// </summary>
        public List<LocationInfo> Locations
        {
            get { return locations; }
            // Null is stored as an empty list so GetLocationInfo and the setters can iterate
            // without a null check.
            set { locations = value ?? new List<LocationInfo>(); }
        }

        System.Xml.XmlNode view3DNode;

        public System.Xml.XmlNode View3DNode
        {
            get { return view3DNode; }
            set { view3DNode = value; }
        }

        /// <summary>
        /// Initializes the Location instance
        /// </summary>
        public Location()
        {
            locations = new List<LocationInfo>();
        }

        /// <summary>
        /// Checks if a given scene and shot specific position info exists
        /// </summary>
        /// <param name="sceneId">scene id representing the scene where the location asset is used</param>
        /// <param name="shot">shot id represeting the shot where the location assets is used</param>
        /// <returns></returns>
        public bool HasLocation(String sceneId, String shot)
        {
            return (GetLocationInfo(sceneId, shot) != null);
        }

        /// <summary>
        /// Gets the scene and shot specific position of a given asset
        /// </summary>
        /// <param name="sceneId">scene id where this asset is used</param>
        /// <param name="shot">shot id where this asset is used</param>
        /// <returns>the two dimensional position of this asset relative to the scene</returns>
        public Vector2D GetPosition(String sceneId, String shot)
        {
            LocationInfo i = GetLocationInfo(sceneId, shot);
            if (i != null)
            {
                return i.Position;
            }
            // When no entry exists, the origin is returned and nothing is stored.
            return new Vector2D(0, 0); // fallback
        }

        /// <summary>
        /// Gets the scene and shot specific position of a given asset
        /// </summary>
        /// <param name="sceneId">scene id where this asset is used</param>
        /// <param name="shot">shot id where this asset is used</param>
        public void SetPosition(String sceneId, String shot, Vector2D position)
        {
            LocationInfo i = GetLocationInfo(sceneId, shot);
            if (i != null)
            {
                i.Position = position;
                return;
            }

            // The first write for a scene/shot pair creates the entry. Its pick size is 40x40, the
            // same value GetPickSize returns when no entry exists, so the pick size reads the same
            // before and after this call.
            i = new LocationInfo();
            i.SceneId = sceneId;
            i.Shot = shot;
            i.Position = position;
            i.PickSize = new Vector2D(40, 40);

            locations.Add(i);
        }
        
        public Vector2D GetPickSize(String sceneId, String shot)
        {
            LocationInfo i = GetLocationInfo(sceneId, shot);
            if (i != null)
            {
                return i.PickSize;
            }
            // Default pick size, matching the one SetPosition gives new entries.
            return new Vector2D(40, 40);
        }

        public void SetPickSize(String sceneId, String shot, Vector2D pickSize)
        {
            LocationInfo i = GetLocationInfo(sceneId, shot);
            if (i != null)
            {
                i.PickSize = pickSize;
                return;
            }

            i = new LocationInfo();
            i.SceneId = sceneId;
            i.Shot = shot;
            // A new entry starts at the origin, matching GetPosition's fallback.
            i.Position = new Vector2D(0, 0);
            i.PickSize = pickSize;

            locations.Add(i);
        }

        /// <summary>
        /// Removes a given position and pickSize information from this location asset instnce
        /// </summary>
        /// <param name="sceneId">scene id where this asset is used</param>
        /// <param name="shot">shot id where this asset is used</param>
        public void RemovePosition(String sceneId, String shot)
        {
            LocationInfo i = GetLocationInfo(sceneId, shot);
            if (i != null)
            {
                locations.Remove(i);
            }
        }

        /// <summary>
        /// Gets the location info specific for a given scene and shot
        /// </summary>
        /// <param name="sceneId">scene id where this asset is used</param>
        /// <param name="shot">shot id where this asset is used</param>
        /// <returns></returns>
        private LocationInfo GetLocationInfo(String sceneId, String shot)
        {
            // Linear scan with ordinal string equality, so a null id matches only a null id.
            foreach (LocationInfo li in locations)
            {
                if (li.SceneId == sceneId && li.Shot == shot) return li;
            }

            return null;
        }
    }
}
