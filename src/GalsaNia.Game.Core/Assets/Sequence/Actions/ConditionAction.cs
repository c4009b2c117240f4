using System;
using GalsaNia.StateChart.Engine;
using System.Xml;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action evals a statechart condition and decides
    /// wether to continue the Sequence that is owning it
    /// or skip a certain amount of following Blocks.
    /// </summary>
    [ActionType("ConditionAction")]
    [ActionCategory("Logic")]
    public class ConditionAction : BranchedAction, IScriptableAction
    {
        /// <summary>
        /// The statechart condition that is evaluated.
        /// </summary>
        private ICondition condition;

        /// <summary>
        /// The amount of Blocks to execute if the condition is met.
        /// </summary>
        private int blocks;

        /// <summary>
        /// User comment.
        /// </summary>
        private string comment;

        /// <summary>
        /// factory
        /// </summary>
        private IDataBindingFactory factory;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConditionAction() : base()
        {
            // One block runs when the condition holds. FromXml only overrides this when a "blocks"
            // attribute exists.
            blocks = 1; // Execute one Block by default (the one after this)
        } 

        public override string Type
        {
            get
            {
                return "ConditionAction";
            }
        }

        public ICondition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public int Blocks
        {
            get { return blocks; }
            set { blocks = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }



        /// <summary>
        /// Set-up the data-binding
        /// </summary>
        /// <param name="factory"></param>
        public void SetBinding(IDataBindingFactory factory)
        {
            this.factory = factory;
            // This has to run before FromXml, which needs the factory to parse the condition. It
            // also installs a condition, so Start and ToXml have one even when the XML has no
            // condition attribute.
            this.condition = factory.createCondition("");
        }


        /// <summary>
        /// Evals the condition and sets the Result-flag
        /// in the BranchedAction (superclass) accordingly.
        /// </summary>
        protected override void Start()
        {
            // The condition is evaluated against the default data model, with the owning
            // sequence's asset id as the instance.
            IDataBinding binding = StateChartPool.GetDefaultDataModel();
            this.Result = 
                binding.EvaluateCondition(
                    condition,
                    null,
                    new DataInstanceId<string>(OwnerSequence.Owner.AssetId)
                );
        }

        /// <summary>
        /// Reads XML data and sets the parameters for this action accordingly.
        /// </summary>
        /// <param name="node"></param>
        public override void FromXml(XmlNode node)
        {
            // Call the superclass functions
            base.FromXml(node);

            // Condition
            if (node.Attributes["condition"] != null)
            {
                // The factory set by SetBinding is required here; without it this throws.
                condition = factory.createCondition(node.Attributes["condition"].Value);
            }

            // Amount of blocks
            if (node.Attributes["blocks"] != null)
            {
                // A non-numeric value throws FormatException.
                blocks = Int32.Parse(node.Attributes["blocks"].Value);
            }

            // Comment
            if (!string.IsNullOrEmpty(node.InnerText))
            {
                // An element with no text keeps the previous comment.
                comment = node.InnerText;
            }
        }

        /// <summary>
        /// Writes XML data describing the action.
        /// </summary>
        /// <param name="node"></param>
        public override void ToXml(XmlElement node)
        {
            // Call superclass functions
            base.ToXml(node);

            node.SetAttribute("condition", condition.ExportToString());
            if (blocks > 1)
            {
                // Values of 1 or less are not written and load back as 1. For example, blocks = 0
                // becomes 1 after a save and reload.
                node.SetAttribute("blocks", blocks.ToString());
            }
            if (!string.IsNullOrEmpty(comment))
            {
                // The comment is stored as the element's text, which is where FromXml reads it
                // back.
                node.InnerText = comment;
            }
        }

        /// <summary>
        /// Retrieve the Informational Text about this action.
        /// </summary>
        /// <returns></returns>
        public override string GetInfotext()
        {
            // The condition text comes from its ToString.
            return "Execute the next Block only if " + condition;
        }
    }
}
