/*
 * Instant sequence action with no data of its own; its ActionType attribute and Type property give
 * the same string, and XML reading and writing pass straight to the base class.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("ChapterCompleteAction")]
    public class ChapterCompleteAction : InstantAction
    {
        public override string Type
        {
            get
            {
                return "ChapterCompleteAction";
            }
        }

        public ChapterCompleteAction()
            : base()
        {

        }

        /// <summary>
        /// Reads nothing beyond what the base class reads, since the action keeps no fields.
        /// </summary>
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
