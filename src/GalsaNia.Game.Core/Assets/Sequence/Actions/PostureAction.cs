using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action switches the posture or stance of a character
    /// asset to another posture / stance. This can be used
    /// to change various things about the character portriat
    /// that will be displayed. e.g. Happy, Sad, Old or Young variants.
    /// </summary>
    [ActionType("PostureAction")]
    public class PostureAction : InstantAction
    {
        public override string Type
        {
            get
            {
                return "PostureAction";
            }
        }

        /// <summary>
        /// Character unique ID string
        /// </summary>
        public string Character { get; set; }
        /// <summary>
        /// Character new posture unique ID string
        /// </summary>
        public string Posture { get; set; }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Both attributes are optional on load; a missing one keeps the current property
            // value.
            if (node.Attributes["posture"] != null)
                this.Posture = node.Attributes["posture"].Value;

            if (node.Attributes["characterref"] != null)
                this.Character = node.Attributes["characterref"].Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            // Both are written unconditionally, unlike FromXml, which tolerates either one
            // missing.
            node.SetAttribute("posture", this.Posture);
            node.SetAttribute("characterref", this.Character);
        }
    }
}
