/*
 * Keeps Task assets. Reading from XML and writing back to XML are both handed to each Task's own
 * FromXml and ToXml, so this pool adds only id handling, default values and pool membership.
 */
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class TaskPool : GenericAssetPool<Task>
    {
        public TaskPool(string name) : base(name) { }

        public override bool HasLogic {
            get {
                return true;
            }
        }

        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal) {
            Task t = new Task();

            // The stored id is cleaned by GetValidId before Task.FromXml runs.
            if (assetnode.Attributes["id"] != null)
                t.Id = GetValidId(assetnode.Attributes["id"].Value);

            t.FromXml(assetnode, loader, importAsGlobal);

            return t;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a) {
            Task task = a as Task;

            task.ToXml(node);
        }

        /// <summary>
        /// The new task is added to the pool here, so CreateNew returns a task that is already
        /// registered. Its path comes from the current path filter.
        /// </summary>
        protected override Asset BuildNewAsset(string suggestedName) {
            Task p = new Task();
            p.Id = GetValidId(suggestedName);
            p.Displayname = suggestedName;
            p.Path = Filter.PathFilter;

            AddAsset(p);

            p.Logic.ControlledAsset = p;

            return p;
        }
    }
}
