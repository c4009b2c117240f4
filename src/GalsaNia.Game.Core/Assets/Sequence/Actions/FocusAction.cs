/*
 * Holds the data of an interruptible sequence action naming a character, a target and whether
 * turning is allowed, and stores them as the targetref, characterref and turnallowed XML
 * attributes.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions 
{
    [ActionType("FocusAction")]
    public class FocusAction : DynamicTimeAction {

        public override string Type {
            get { return "FocusAction"; } 
        }
        
        public override bool IsInteruptable {
            get { return true; }
        }
        
        public bool TurnAllowed
        {
            get;
            set;
        }
        
         public string Character
        {
            get;
            set;
        }

        
        public string Target
        {
            get;
            set;
        }
        
        public FocusAction () 
        {
            this.TurnAllowed = true;
        }        

        public override void FromXml (XmlNode node) {
            base.FromXml(node);

            if(node.Attributes["targetref"] != null)
            {
                this.Target = node.Attributes["targetref"].Value; 
            }

            if(node.Attributes["characterref"] != null)
            {
                this.Character = node.Attributes["characterref"].Value; 
            }
            
            // A missing turnallowed resets TurnAllowed to true, so a reused instance does not keep
            // an earlier false. Boolean.Parse accepts true or false in any case and throws on
            // other text.
            if(node.Attributes["turnallowed"] != null)
            {
                this.TurnAllowed = Boolean.Parse(node.Attributes["turnallowed"].Value);
            }
            else
            {
                this.TurnAllowed = true;
            }
        }

        
        public override void ToXml (XmlElement node) {
            base.ToXml(node);
            node.SetAttribute("targetref", this.Target);
            node.SetAttribute("characterref", this.Character);
            // turnallowed is written only when false, as "False". True is left out and read back
            // as the default.
            if(!this.TurnAllowed)
            {
                node.SetAttribute("turnallowed", this.TurnAllowed.ToString());
            }
        }
    }
}
