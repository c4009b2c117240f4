/*
 * Two instant sequence actions that carry only names and flags through XML. PlaceAtAnimoAction
 * pairs a scene object id with an animation name, reports both through IAnimationUser, always asks
 * to be preloaded and finishes in the same step it starts. NavMeshAction holds a navigation mesh
 * layer name and whether that layer is enabled.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("PlaceAtAnimoAction")]
    public class PlaceAtAnimoAction : InstantAction, IAnimationUser
    {
        public string SceneObjectId { get; set; }

        public string AnimationName { get; set; }

        public override string Type
        {
            get { return "PlaceAtAnimoAction"; }
        }

        public PlaceAtAnimoAction()
        {
        }

        /// <summary>
        /// Setting Done right after the base start completes the action on its first start.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Done = true;
        }

        /// <summary>
        /// Always true; the setter ignores its value, so preloading cannot be switched off for this
        /// action.
        /// </summary>
        public override bool Preload
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Both attributes are required; a missing one makes .Value be read on null and throws.
        /// </summary>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            SceneObjectId = node.Attributes["sceneObjectId"].Value;
            AnimationName = node.Attributes["animationName"].Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("animationName", AnimationName);
        }

        public string GetSceneObjectId()
        {
            return SceneObjectId;
        }

        public string GetAnimation()
        {
            return AnimationName;
        }
    }

    [ActionType("NavMeshAction")]
    public class NavMeshAction : InstantAction
    {
        public string NavMeshLayer { get; set; }
        public bool Enabled { get; set; }

        public override string Type
        {
            get { return "NavMeshAction"; }
        }

        public NavMeshAction()
        {
          
        }

   
        /// <summary>
        /// Both attributes are required, and enabled must be text that bool.Parse accepts, such as
        /// the True or False that ToXml writes.
        /// </summary>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            NavMeshLayer = node.Attributes["navMeshLayer"].Value;
            Enabled = bool.Parse(node.Attributes["enabled"].Value);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("navMeshLayer", NavMeshLayer);
            node.SetAttribute("enabled", Enabled.ToString());
        }
    }
}
