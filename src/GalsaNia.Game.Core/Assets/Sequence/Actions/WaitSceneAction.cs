using System;


using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;


namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Wait Action that waits until a scene is left by the user
    /// If no scene Id was given it just waits the specified time
    /// </summary>
    [ActionType("WaitSceneAction")]
    public class WaitSceneAction : DynamicTimeAction
    {
        /// <summary>
        /// The sceneId attribute may be missing on read, which keeps older data loading, but it is
        /// always written on save.
        /// </summary>
        private string sceneId;

        public string SceneId
        {
            get { return sceneId; }
            set { sceneId = value; }
        }

        public override string Type
        {
            get { return "WaitSceneAction"; }
        }
        
        public WaitSceneAction()
        { }

        /// <summary>
        /// Instantly finish this action
        /// </summary>
        protected override void Start()
        {
            // The scene waiting is not done in this class.
            base.Start();
            // set done to true. The rest is done by the sequence
            Done = true;
        }


        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            
            // optional (in backwards compability)
            if (node.Attributes["sceneId"] != null)
            {
                this.sceneId = node.Attributes["sceneId"].Value;
            }


        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("sceneId", sceneId);
        }
    }
}
