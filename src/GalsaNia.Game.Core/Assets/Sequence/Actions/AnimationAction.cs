/*
 * Sequence action that names an animation for a scene object. It finishes as soon as it starts and
 * exposes the object id and animation name through IAnimationUser, so other code can play the
 * animation. Its settings round-trip through XML attributes.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("AnimationAction")]
    public class AnimationAction : FixedTimeAction, IAnimationUser
    {
        public String SceneObjectId
        {
            get;
            set;
        }

        public String AnimationName
        {
            get;
            set;
        }

        public bool Force = false;

        public override string Type
        {
            get { return "AnimationAction"; }
        }

        public AnimationAction()
            : base()
        {
        }

        protected override void Start()
        {
            // Marks the action finished at once; nothing is played by this method.
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // sceneObjectId and animationName are required: a missing attribute makes .Value throw
            // a NullReferenceException.
            SceneObjectId = node.Attributes["sceneObjectId"].Value;
            AnimationName = node.Attributes["animationName"].Value;
            // The optional force flag is read with Boolean.Parse, so only true or false (any
            // letter case) is accepted and anything else throws FormatException.
            if (node.Attributes["force"] != null)
                Force = Boolean.Parse(node.Attributes["force"].Value);
        }
        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("animationName", AnimationName);
            // Force is written only when true; on reading, an absent attribute leaves the default
            // false, so the round trip keeps the value.
            if (Force)
                node.SetAttribute("force", Force.ToString());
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
}
