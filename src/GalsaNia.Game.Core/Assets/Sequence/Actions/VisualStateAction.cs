/*
 * Sets a named visual state on the scene object given by SceneObjectId. Start only marks the
 * action done, and the lookup and state change sit in Complete. Complete tries the ItemPool first
 * and then the CharacterPool, and applies the state to the first hit. The id and state are also
 * exposed through IVisualStateUser.
 */
using GalsaNia.Game.Core.Assets.Pools;
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("VisualStateAction")]
    public class VisualStateAction : DynamicTimeAction, IVisualStateUser
    {
        public string SceneObjectId { get; set; }

        public string VisualState { get; set; }

        public bool Force { get; set; }
        public override string Type
        {
            get { return "VisualStateAction"; }
        }

        public VisualStateAction()
        {
            Force = false;
        }

        protected override void Start()
        {
            Done = true;
        }

        protected override void Complete()
        {
            // Items are checked first, so an id present in both pools changes only the item. An id
            // in neither pool changes nothing.
            ItemAsset item = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(this.SceneObjectId);
            if (item != null)
            {                
                item.SetVisualState(this.VisualState);
                return;
            }

            Character character = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(this.SceneObjectId);
            if (character != null)
            {
                character.SetVisualState(this.VisualState);
            }
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);

            // All three attributes must exist, because a missing one makes the indexer return null
            // and the read throw. force must be true or false in any case.
            this.SceneObjectId = node.Attributes["sceneObjectId"].Value;
            this.VisualState = node.Attributes["visualState"].Value;
            this.Force = Boolean.Parse(node.Attributes["force"].Value);
        }

        public override void ToXml(System.Xml.XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", this.SceneObjectId);
            node.SetAttribute("visualState", this.VisualState);
            node.SetAttribute("force", this.Force.ToString());
        }

        public string GetSceneObjectId()
        {
            return this.SceneObjectId;
        }

        public string GetVisualState()
        {
            return this.VisualState;
        }
    }
}
