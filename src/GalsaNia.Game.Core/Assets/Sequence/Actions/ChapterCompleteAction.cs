/*
 * Instant sequence action with no data of its own. Its FromXml and ToXml override the base
 * versions without calling them, so no base-class attributes are read or written for it.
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

        public override void FromXml(XmlNode node)
        {
            // nothing to do              
        }

        public override void ToXml(XmlElement node)
        {
            // nothing to do
        }
    }
}
