/*
 * A sequence action that switches the context's current shot and finishes at once. Shot is stored
 * as the "shot2" attribute, and Tween is stored only when true.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("ShotAction")]
    public class ShotAction : DynamicTimeAction
    {
        public override string Type
        {
            get { return "ShotAction"; }
        }

        public string Shot { get; set;  }
        public bool Tween { get; set; }

        public ShotAction() : base()
        {
            Tween = false;
        }

        protected override void Start()
        {
            context.SetCurrentShot(Shot);
           
            // Done is set inside Start, so the action completes without waiting.
            Done = true;            
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Unlike tween, shot2 is required: reading a node without it throws a
            // NullReferenceException.
            Shot = node.Attributes["shot2"].Value;

            if(node.Attributes["tween"] != null)
            {
                Tween = Boolean.Parse(node.Attributes["tween"].Value);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("shot2", Shot);

            if(Tween)
            {
                node.SetAttribute("tween", Tween.ToString());
            }
        }

    }
}
