/*
 * A fixed-time sequence action that names a character and an animation for it, and exposes them
 * through IAnimationUser as a scene object id and an animation name. The character is held as an
 * AssetRef bound to the character pool and created in the constructor. FromXml fills its asset id
 * and ToXml writes it back.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("MoveAndPlayAction")]
    public class MoveAndPlayAction : FixedTimeAction, IAnimationUser
    {
        public String AnimationName { get; set; }

        /// <summary>
        /// Returns the character that moves along then spline
        /// </summary>
        private AssetRef movingCharAsset;
        public AssetRef MovingCharacterAsset
        {
            get
            {
                return movingCharAsset;
            }
            set
            {
                movingCharAsset = value;
            }
        }

        public override string Type
        {
            get { return "MoveAndPlayAction"; }
        }

        public MoveAndPlayAction()
        {
            // The ref is created up front so FromXml can set AssetId without a null check.
            movingCharAsset = new AssetRef(PoolManager.Instance.GetPool<CharacterPool>());
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["animation"] != null)
            {
                AnimationName = node.Attributes["animation"].Value;
            }

            if (node.Attributes["movingcharacter"] != null)
            {
                string val = node.Attributes["movingcharacter"].Value;
                // The value avatar is stored as an empty asset id rather than as a literal id.
                if (val == "avatar")
                    val = "";
                movingCharAsset.AssetId = val;
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("animation", AnimationName);
            // Any movingcharacter attribute already on the node is dropped first, so when the ref
            // resolves no asset the attribute is left out instead of keeping an old value.
            if (node.Attributes["movingcharacter"] != null)
            {
                node.RemoveAttribute("movingcharacter");
            }
            if (movingCharAsset.ReferencedAsset != null)
            {
                node.SetAttribute("movingcharacter", movingCharAsset.AssetId);
            }
        }

        public string GetSceneObjectId()
        {
            return MovingCharacterAsset.AssetId;
        }

        public string GetAnimation()
        {
            return AnimationName;
        }
    }
}
