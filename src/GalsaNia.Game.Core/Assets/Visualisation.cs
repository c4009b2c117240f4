namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Abstract Class for all visualisations. A visualization is a collection of different
    /// assets and is used by assets to represent a complete visualized entity
    /// </summary>
    public abstract class Visualisation
    {
        string id;
       
        /// <summary>
        /// Checks if the visualization uses an asset or not
        /// </summary>
        /// <param name="a">Asset which is checked for in visualization</param>
        /// <returns>True if the asset is contained by the visualization, false otherwise </returns>
        public abstract bool UsesAsset(Asset a);

        /// <summary>
        /// Implementations swap every reference to oldId for newId; it is abstract because only
        /// subclasses know which ids they hold.
        /// </summary>
        public abstract void ReplaceId(string oldId, string newId);

        /// <summary>
        /// Gets or sets the visualisations specific id
        /// </summary>
        public string Id
        {
            get { return id; }
            // No check is made, so null or a duplicate id is stored as given.
            set { id = value; }
        }


        public Visualisation()
        {
            // Starts as "default" so ToString has a value before Id is assigned.
            id = "default";
        }

        public override string ToString()
        {
            return id;
        }
    }
}
