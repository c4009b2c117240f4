/*
 * Base for assets whose behaviour is driven by an AssetLogic created in the constructor: saving,
 * backup, file deletion, asset-usage checks and start/stop are all forwarded to that logic, and
 * script edits in it are reported to the pool as a logic change. Reading XML first ties the logic
 * to this asset, then loads it from the "logic" child node; writing appends a new "logic" element.
 * Task is a concrete kind that adds nothing.
 */
using System;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    public abstract class LogicAsset : Asset{

        private AssetLogic assetLogic;
        public AssetLogic Logic
        {
            get
            {
                return assetLogic;
            }
        }

        public override AssetLogic GetLogic()
        {
            return assetLogic;
        }

        public LogicAsset()
            : base()
        {
            assetLogic = new AssetLogic();
            assetLogic.ScriptChanged +=new EventHandler(assetLogic_ScriptChanged);
        }

        void assetLogic_ScriptChanged(object sender, EventArgs e)
        {
            // Pool is dereferenced without a check, so a script change is expected only while the
            // asset is in a pool.
            Pool.FireAssetLogicChanged(this);
        }

        public override void AddedToPool()
        {
            base.AddedToPool();
            // Runs once Pool is set and pushes the logic's property set into the pool's system
            // properties.
            Pool.SetSystemProperties(Logic.Properties);
        }


        public override void RemovingFromPool()
        {
            // Unlinks the logic from this asset before dropping it; afterwards Logic is null,
            // which Start and Stop check for.
            Logic.ControlledAsset = null;
            assetLogic = null;
            base.RemovingFromPool();
        }

        public void FromXml(System.Xml.XmlNode topicNode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            System.Xml.XmlNode logicNode = topicNode.SelectSingleNode("logic");
            // The logic is linked to this asset before it reads its XML.
            this.assetLogic.ControlledAsset = this;
            this.assetLogic.FromXml(logicNode as System.Xml.XmlElement, loader, importAsGlobal );
        }

        public void ToXml(System.Xml.XmlElement topic)
        {
            System.Xml.XmlElement logicNode = topic.OwnerDocument.CreateElement("logic");
            this.assetLogic.ToXml(logicNode);
            topic.AppendChild(logicNode);
        }

        public override void OnSave(AbstractAssetLoader loader)
        {
            Logic.OnSave(loader);
        }

        public override void OnSaveBackup(AbstractAssetLoader loader)
        {
            Logic.OnSaveBackup(loader);
        }

        public override void OnDeleteAssetFiles(AbstractAssetLoader loader) {
                Logic.OnDeleteAssetFiles(loader);
        }

        public override bool UsesAsset(Asset a)
        {
            return Logic.UsesAsset(a);
        }

        public void Start(GalsaNia.Game.Core.Game.GameContext gameContext)
        {
            if (Logic != null)
            {
                Logic.Start(gameContext);
            }
        }

        public void Stop()
        {
            if (Logic != null)
            {
                Logic.Stop();
            }
        }


        public void Reset()
        {
        }
    }


    public class Task : LogicAsset
    {
        public Task()
        {
        } 
    }

   
}
