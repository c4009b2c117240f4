/*
 * Shows a text asset at a position for a set number of seconds and counts that time down in
 * Update. A persistent text is also recorded in the game state when the action starts. The text
 * reference, position, target screen, persistence flag and duration are kept in XML, and the text
 * reference takes part in asset usage lookups and id replacement.
 */
using System;
using System.Xml;
using System.Globalization;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows a text on the screen for a given time. A persistent text stays
    /// (and is kept in the game state) until a RemoveOnScreenTextAction removes it.
    /// </summary>
    [ActionType("OnScreenTextAction")]
    [ActionCategory("Text")]
    public class OnScreenTextAction : FixedTimeAction
    {
        /// <summary>
        /// Seconds still to show; Start sets it from Duration and each Update lowers it.
        /// </summary>
        private float timeLeft;

        public override string Type
        {
            get { return "OnScreenTextAction"; }
        }

        public AssetRef Text { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public string TargetScreen { get; set; }

        public bool Persistent { get; set; }

        /// <summary>
        /// seconds the action lasts
        /// </summary>
        public float Duration { get; set; }

        public OnScreenTextAction() : base()
        {
            Text = new AssetRef(PoolManager.Instance.GetPool<TextPool>());
            TargetScreen = "";
        }

        protected override void Start()
        {
            base.Start();
            if (Persistent)
            {
                // Only the text id and position go to the game state; the target screen and
                // duration do not.
                context.GameState.AddPersistentOnScreenText(Text.AssetId, X, Y);
            }
            timeLeft = Duration;
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // The action ends only when the remaining time falls below zero. For example, a
            // Duration of 0.1 with 33 ms frames leaves 0.067, 0.034, 0.001 and then -0.032, so the
            // action is done on the fourth update. A zero Duration ends on the first update with
            // more than 0 ms.
            timeLeft -= milliseconds / 1000.0f;
            if (timeLeft < 0)
                Done = true;
        }

        public override void Skip()
        {
            // Skipping ends the action at once, whatever time is left.
            Done = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            if (node.Attributes["textref"] != null)
            {
                Text.AssetId = node.Attributes["textref"].Value;
            }
            if (node.Attributes["x"] != null)
            {
                X = float.Parse(node.Attributes["x"].Value, CultureInfo.InvariantCulture);
            }
            if (node.Attributes["y"] != null)
            {
                Y = float.Parse(node.Attributes["y"].Value, CultureInfo.InvariantCulture);
            }
            if (node.Attributes["targetScreen"] != null)
            {
                TargetScreen = node.Attributes["targetScreen"].Value;
            }
            if (node.Attributes["persistent"] != null)
            {
                // Boolean.Parse accepts "True" or "False" in any letter case, which matches what
                // ToXml writes.
                Persistent = Boolean.Parse(node.Attributes["persistent"].Value);
            }
            if (node.Attributes["duration"] != null)
            {
                Duration = float.Parse(node.Attributes["duration"].Value, CultureInfo.InvariantCulture);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("textref", Text.AssetId);
            node.SetAttribute("x", X.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("y", Y.ToString(CultureInfo.InvariantCulture));
            if (!String.IsNullOrEmpty(TargetScreen))
                node.SetAttribute("targetScreen", TargetScreen);
            // The persistent attribute is written only when it is set, so a missing attribute
            // reads back as false.
            if (Persistent)
                node.SetAttribute("persistent", Persistent.ToString());
            node.SetAttribute("duration", Duration.ToString(CultureInfo.InvariantCulture));
        }

        public override bool UsesAsset(Asset a)
        {
            return Text.ReferencedAsset == a || base.UsesAsset(a);
        }

        public override void ReplaceId(string oldId, string newId)
        {
            if (Text.AssetId == oldId)
            {
                Text.AssetId = newId;
            }
        }
    }
}
