using System;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;


using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// 
    /// This is a DynamicTimeAction that simply terminates directly after its creation
    /// 
    /// </summary>
    [ActionType("ShowCreditsAction")]
    public class ShowCreditsAction : DynamicTimeAction
    {

        public override string Type
        {
            get { return "ShowCreditsAction"; }
        }


        public ShowCreditsAction()
        { }

        /// <summary>
        /// Starts the show credits action and finishes it immediately
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Done = true;
        }


        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
        }
    }
}
