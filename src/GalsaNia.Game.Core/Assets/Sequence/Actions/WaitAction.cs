/*
 * a fixed-time action that ends once its duration in seconds has run out, counting down by the
 * milliseconds passed to each update, and that Skip can end early only when it is marked skipable.
 * The duration, the skipable flag and an optional text condition are read from and written to xml.
 */
using System;
using System.Xml;
using System.Globalization;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("WaitAction")]
    public class WaitAction : FixedTimeAction
    {
        /// <summary>
        /// seconds still to wait; Start resets it to the duration.
        /// </summary>
        float timeLeft;
        float duration;
        string condition;
        bool skipable;

        #region properties

        public override string Type
        {
            get
            {
                return "WaitAction";
            }
        }

        public float Duration
        {
            get
            {
                return duration;
            }
            set
            {
                this.duration = value;
            }
        }

        public bool Skipable
        {
            get
            {
                return skipable;
            }
            set
            {
                this.skipable = value;
            }
        }

        #endregion properties

        public WaitAction()
        {
            timeLeft = 0.0f;
            duration = 0.0f;
            this.condition = null;
        }

        protected override void Start()
        {
            base.Start();
            this.timeLeft = duration;
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // milliseconds become seconds, and Done is set only once the remainder drops below
            // zero; with a duration of 1 and updates of 500 ms the action ends on the third update
            // (0.5, 0.0, -0.5).
            timeLeft -= milliseconds / 1000.0f;
            if (timeLeft < 0)
                this.Done = true;
        }

        public override void Skip()
        {
            // a wait that is not skipable ignores Skip and runs its full duration.
            if (this.skipable)
                this.Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // missing attributes keep the current values, which are 0 seconds and not skipable on
            // a fresh action.
            if (node.Attributes["duration"] != null)
                duration = float.Parse(node.Attributes["duration"].Value, CultureInfo.InvariantCulture);

            if (node.Attributes["skipable"] != null)
                skipable = bool.Parse(node.Attributes["skipable"].Value);

            // the element's first text child, if any, becomes the condition, and ToXml writes it
            // back as a text node.
            XmlText text = node.SelectSingleNode("text()") as XmlText;
            if (text != null)
                condition = text.Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("duration", duration.ToString(CultureInfo.InvariantCulture));
            // skipable is written only when true, since reading treats a missing attribute as
            // false.
            if (this.skipable)
                node.SetAttribute("skipable", this.skipable.ToString());

            if (!string.IsNullOrEmpty(this.condition))
            {
                XmlText cdata = node.OwnerDocument.CreateTextNode(condition);
                node.AppendChild(cdata);
            }
        }

        public override string GetInfotext()
        {
            // the duration is formatted with the current culture, so 2.5 may show as "2.5" or
            // "2,5".
            return "Wait for " + this.duration.ToString() + " seconds.";
        }
    }
}
