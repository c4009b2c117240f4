using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Places a character at the move position of a scene object.
    /// </summary>
    [ActionType("PlaceAction")]
    public class PlaceAction : InstantAction
    {
        public override string Type
        {
            get { return "PlaceAction"; }
        }

        /// <summary>
        /// Character unique ID string
        /// </summary>
        public string Character { get; set; }

        /// <summary>
        /// The id of the scene object to place the character at
        /// </summary>
        public string Position { get; set; }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Both are optional and keep the previous value, null on a new action. The XML names
            // are characterref and positionId, not the property names.
            if (node.Attributes["characterref"] != null)
                this.Character = node.Attributes["characterref"].Value;

            if (node.Attributes["positionId"] != null)
                this.Position = node.Attributes["positionId"].Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("characterref", this.Character);
            node.SetAttribute("positionId", this.Position);
        }
    }
}
