/*
 * Stores scene assets and converts them to and from XML, handing each shot's visual data to the
 * factory and serializer passed in at construction. Reading builds a scene from its id, an
 * optional parent scene, its shots and its logic element, and writing emits the same parts. Scenes
 * report that they have logic. Each new or loaded scene has its logic bound to itself before any
 * logic settings are read.
 */
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class ScenePool : GenericAssetPool<Scene>
    {
        private VisualisationFactory CreateVisualidationFromXml;
        private VisualisationSerializer VisualisationToXml;

        public ScenePool(string name, VisualisationFactory visFactory, VisualisationSerializer serializer)
            : base(name)
        {
            CreateVisualidationFromXml = visFactory;
            VisualisationToXml = serializer;
        }

        public override bool HasLogic
        {
            get { return true; }
        }

        #region IAssetPool Members

        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            Scene a = new Scene();
            if (assetnode.Attributes["id"] != null)
            {
                a.Id = GetValidId(assetnode.Attributes["id"].Value);
            }

            if (assetnode.Attributes["parentScene"] != null)
                a.ParentScene.AssetId = assetnode.Attributes["parentScene"].Value;

            XmlElement shotsnode;

            foreach (XmlElement _shotsnode in assetnode.SelectNodes("shots/shot"))
            {
                shotsnode = _shotsnode;
                // Shots without both a name and an imageref attribute are skipped without notice.
                if (shotsnode.Attributes["name"] != null && shotsnode.Attributes["imageref"] != null)
                {
                    SceneShot shot = new SceneShot();
                    shot.FromXml(shotsnode, CreateVisualidationFromXml);
                    a.AddShot(shot);
                }
            }

            XmlElement logicnode = assetnode.SelectSingleNode("logic") as XmlElement;
            // Binding must come before FromXml, because loading the statechart falls back to the
            // controlled asset's id when no statechart id is set. Binding happens even when no
            // logic node exists.
            a.Logic.ControlledAsset = a;

            if (logicnode != null)
            {
                a.Logic.FromXml(logicnode, loader, importAsGlobal);
            }

            return a;
        }

        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            Scene scene = a as Scene;

            // The "none" value means there is no parent, so the attribute is left out and reading
            // keeps the default empty reference.
            if (scene.ParentScene.AssetId != "none")
            {
                node.SetAttribute("parentScene", scene.ParentScene.AssetId);
            }            

            XmlDocument doc = node.OwnerDocument;
            XmlElement shotsnode = doc.CreateElement("shots");

            foreach (SceneShot shot in scene.Shots.Values)
            {
                shot.ToXml(shotsnode, VisualisationToXml);
            }

            node.AppendChild(shotsnode);

            XmlElement logicnode = doc.CreateElement("logic");
            scene.Logic.ToXml(logicnode);
            node.AppendChild(logicnode);
        }

        public override Asset CreateNew()
        {
            return BuildNewAsset("Scene");
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            Scene newScene = new Scene();
            
            newScene.Id = GetValidId(suggestedName);
            newScene.Displayname = suggestedName;
            newScene.Path = Filter.PathFilter;
            this.AddAsset(newScene);

            // Bound only after the id is fixed, since binding builds the logic's instance id from
            // the scene id.
            newScene.Logic.ControlledAsset = newScene;

            return newScene;
        }

        #endregion
    }
}
