/*
 * a move action that also names an animation, and exposes the moving character's asset id and that
 * animation name through IAnimationUser. Preload is fixed to true and setting it has no effect.
 * The animation name round-trips through an optional "animation" attribute.
 */
using System;
using System.Xml;
using Pixelpracht.Geometry2D;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("MoveToAnimoAction")]
    public class MoveToAnimoAction : BaseMoveToAction, IAnimationUser
    {
        public string GetSceneObjectId()
        {
            // the scene object id is the asset id held by the moving character reference of the
            // base move action.
            return this.MovingCharacterAsset.AssetId;
        }

        public string GetAnimation()
        {
            return AnimationName;
        }

        public string AnimationName { get; set; }
        #region constructor
        public override string Type
        {
            get
            {
                return "MoveToAnimoAction";
            }
        }

        public MoveToAnimoAction() : base()
        {
        }

        public override bool Preload
        {
            get
            {
                return true;
                //preload always true since aniob needs is visual availible
            }
            set
            {
            }
        }

        #endregion constructor
        #region public methods
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // without the attribute the name keeps its previous value, which is null on a fresh
            // action.
            if (node.Attributes["animation"] != null)
                this.AnimationName = node.Attributes["animation"].Value;
        }
        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("animation", AnimationName);
        }
        #endregion public methods
    }
}
