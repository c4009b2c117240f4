using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action adjusts the pitch value of the current background music,
    /// which is to say that this can only be used for 
    /// changing the music theme that is already underway.
    /// </summary>
    [ActionType("PitchMusicAction")]
    public class PitchMusicAction : DynamicTimeAction
    {
        /// <summary>
        /// Time value.
        /// </summary>
        public float Time
        {
            get;
            set;
        }

        public override string Type
        {
            get
            {
                return "PitchMusicAction";
            }
        }

        protected override void Start()
        {
            base.Start();
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            this.Time = float.Parse(node.Attributes["time"].Value, CultureInfo.InvariantCulture);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("time", this.Time.ToString(CultureInfo.InvariantCulture));
        }
    }
}
