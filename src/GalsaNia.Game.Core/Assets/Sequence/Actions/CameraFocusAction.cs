/*
 * Reads and writes a camera-focus step of an action sequence as XML attributes. While the step
 * plays, it counts its duration down in seconds so the sequence stays held until the time is used
 * up. _Start loads the countdown from Duration, each Update subtracts the elapsed milliseconds,
 * and Done is set once nothing is left.
 */
using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Lets the camera focus a scene object, with zoom and pan, over a duration.
    /// </summary>
    [ActionType("CameraFocusAction")]
    public class CameraFocusAction : FixedTimeAction
    {
        /// <summary>
        /// Remaining seconds, reloaded from Duration on every start so that a replayed action waits
        /// the full time again.
        /// </summary>
        private float timeLeft;

        public override string Type
        {
            get { return "CameraFocusAction"; }
        }

        public string Target { get; set; }

        public float Zoom { get; set; }

        public float Pan { get; set; }

        /// <summary>
        /// seconds the camera takes
        /// </summary>
        public float Duration { get; set; }

        protected override void _Start()
        {
            this.timeLeft = Duration;
            base._Start();
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // Milliseconds are converted to seconds here. With Duration 0.5 and 16 ms frames, 31
            // updates leave 0.004, so a 32nd is needed, about 512 ms in all. A Duration of zero or
            // below finishes on the first Update.
            timeLeft -= milliseconds / 1000.0f;
            if (timeLeft <= 0)
                this.Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["targetref"] != null)
                this.Target = node.Attributes["targetref"].Value;
            // Parsing with the invariant culture keeps "0.5" meaning half a second even where the
            // current culture uses a comma separator. Attributes that are absent keep their
            // earlier values.
            if (node.Attributes["zoom"] != null)
                this.Zoom = float.Parse(node.Attributes["zoom"].Value, CultureInfo.InvariantCulture);
            if (node.Attributes["pan"] != null)
                this.Pan = float.Parse(node.Attributes["pan"].Value, CultureInfo.InvariantCulture);
            if (node.Attributes["duration"] != null)
                this.Duration = float.Parse(node.Attributes["duration"].Value, CultureInfo.InvariantCulture);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("targetref", this.Target);
            node.SetAttribute("zoom", this.Zoom.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("pan", this.Pan.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("duration", this.Duration.ToString(CultureInfo.InvariantCulture));
        }
    }
}
