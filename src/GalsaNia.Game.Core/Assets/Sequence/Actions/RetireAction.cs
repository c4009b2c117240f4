using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Lets a character retire in favour of the avatar. A blocking retire lasts until the character is idle again.
    /// </summary>
    [ActionType("RetireAction")]
    public class RetireAction : DynamicTimeAction
    {
        /// <summary>
        /// A retire with no "blocking" attribute in the XML counts as blocking, because the
        /// constructor sets Blocking to true.
        /// </summary>
        public override string Type
        {
            get { return "RetireAction"; }
        }

        /// <summary>
        /// Character unique ID string
        /// </summary>
        public string Character { get; set; }

        public bool Blocking { get; set; }

        public RetireAction()
        {
            Blocking = true;
        }

        /// <summary>
        /// The action finishes as soon as it starts.
        /// </summary>
        protected override void Start()
        {
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["characterref"] != null)
                this.Character = node.Attributes["characterref"].Value;

            // Boolean.Parse accepts only "true" or "false", in any letter case; any other text
            // throws a FormatException.
            if (node.Attributes["blocking"] != null)
                this.Blocking = Boolean.Parse(node.Attributes["blocking"].Value);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("characterref", this.Character);
            // Blocking is written only when false, since a missing attribute already reads back as
            // true.
            if (!Blocking) node.SetAttribute("blocking", Blocking.ToString());
        }
    }
}
