/*
 * Extends the on-screen text with a list of script expressions stored as value elements. When the
 * action starts, the expressions are run in order and their results are kept in Values, so
 * placeholder i takes the result of the i-th expression.
 */
using System.Collections.Generic;
using System.Xml;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// An on-screen text whose placeholders ({0}, {1}, ...) are filled with the values of
    /// script expressions (one value element each), evaluated when the action starts.
    /// </summary>
    [ActionType("OnScreenTemplateTextAction")]
    [ActionCategory("Text")]
    public class OnScreenTemplateTextAction : OnScreenTextAction
    {
        public override string Type
        {
            get { return "OnScreenTemplateTextAction"; }
        }

        private List<string> valueExpressions = new List<string>();

        public object[] Values { get; private set; }

        public OnScreenTemplateTextAction() : base()
        {
            // Values stays empty until the action starts.
            Values = new object[0];
        }

        protected override void Start()
        {
            base.Start();
            IDataBinding binding = StateChartPool.GetDefaultDataModel();
            Values = new object[valueExpressions.Count];
            for (int i = 0; i < Values.Length; i++)
            {
                // Each expression becomes a script by prefixing "return ", so "score * 2" runs as
                // "return score * 2". It is evaluated for the data instance of the sequence's
                // owner asset. Only the first returned value is kept, and the slot stays null when
                // nothing is returned.
                object[] result = binding.ExecuteScript("return " + valueExpressions[i], null, new DataInstanceId<string>(OwnerSequence.Owner.AssetId));
                Values[i] = result != null && result.Length > 0 ? result[0] : null;
            }
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Clearing first keeps a second load from adding the same expressions twice.
            valueExpressions.Clear();
            foreach (XmlNode v in node.SelectNodes("value"))
            {
                valueExpressions.Add(v.InnerText);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            foreach (string expression in valueExpressions)
            {
                XmlElement v = node.OwnerDocument.CreateElement("value");
                v.InnerText = expression;
                node.AppendChild(v);
            }
        }
    }
}
