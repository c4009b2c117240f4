/*
 * Extends the move-to-position action with a distance tolerance, read from and written to the
 * tolerance attribute after the base class handles its own attributes.
 */
using System;
using System.Globalization;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("MoveCloseToPositionAction")]
    [ActionCategory("MoveCloseTo")]
    public class MoveCloseToPositionAction : MoveToPositionAction
    {
        /// <summary>
        /// distance to the target
        /// </summary>
        public float DistanceTolerance = 0.3f;

        public override string Type { get { return "MoveCloseToPositionAction"; } }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Optional; without it the tolerance stays at 0.3, and ToXml always writes it back in
            // invariant culture.
            if (node.Attributes["tolerance"] != null)
            {
                DistanceTolerance = float.Parse(node.Attributes["tolerance"].Value, CultureInfo.InvariantCulture);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("tolerance", DistanceTolerance.ToString(CultureInfo.InvariantCulture));
        }
    }
}
