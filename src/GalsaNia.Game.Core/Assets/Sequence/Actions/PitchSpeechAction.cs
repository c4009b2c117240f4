/*
 * Holds a speech pitch setting for one scene object as a sequence action, and reads and writes it
 * as XML attributes. The action ends in the same call that starts it. Both attributes are optional
 * when reading, so a node without targetValue keeps the default of 1.0.
 */
using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action sets the pitch of the speech of a character (a scene object).
    /// </summary>
    [ActionType("PitchSpeechAction")]
    public class PitchSpeechAction : DynamicTimeAction
    {
        public string SceneObjectId { get; set; }

        /// <summary>
        /// The pitch value.
        /// </summary>
        public float TargetValue { get; set; }

        public override string Type
        {
            get
            {
                return "PitchSpeechAction";
            }
        }

        public PitchSpeechAction()
        {
            TargetValue = 1.0f;
        }

        protected override void Start()
        {
            base.Start();
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["sceneObjectId"] != null)
                this.SceneObjectId = node.Attributes["sceneObjectId"].Value;
            // Parsed with the invariant culture, so "1.5" reads as one and a half on any system
            // locale; text that is not a number throws FormatException.
            if (node.Attributes["targetValue"] != null)
                this.TargetValue = float.Parse(node.Attributes["targetValue"].Value, CultureInfo.InvariantCulture);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", this.SceneObjectId);
            node.SetAttribute("targetValue", this.TargetValue.ToString(CultureInfo.InvariantCulture));
        }
    }
}
