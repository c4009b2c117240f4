/*
 * Shows a spoken text asset as a skippable, timed text action. The text is referenced through an
 * AssetRef into the SpokenTextPool. Start resolves it into PrintText, or into a placeholder naming
 * the missing id, and logs the use, and TextColor takes the speaker character's speech color.
 * FromXml resets each optional setting to its default before reading. ToXml writes skip, position
 * and show mode only when they differ from those defaults, so saving and reloading keeps the same
 * values.
 */
using GalsaNia.Game.Core.Assets.Pools;
using Pixelpracht.Drawing;
using System;
using System.Xml;
using System.Globalization;
using System.Xml.Serialization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionCategory("Text")]
    [ActionType("SpeachAction")]
    public class SpeachAction : DynamicTimeAction
    {
        public enum ShowMode { Default, Hide, ForceShow }

        public override String Type
        {
            get { return "SpeachAction"; }
        }

        /// <summary>
        /// Filled only by Start, so PrintText and GetInfotext return null until the action has
        /// started.
        /// </summary>
        protected string printText;
        public string PrintText
        {
            get { return printText; }
        }

        private float delay;
        public float Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        /// <summary>
        /// Set true by FromXml only when both x and y are present. X and Y are -1 when their
        /// attribute is absent.
        /// </summary>
        public bool ManualPalcement
        {
            get;
            set;
        }

        public float X
        {
            get;
            set;
        }

        public float Y
        {
            get;
            set;
        }

        public ShowMode Show
        {
            get;
            set;
        }

        private AssetRef text;
        public AssetRef Text
        {
            get { return text; }
            set { text = value; }
        }

        protected bool skipable;
        public bool Skipable
        {
            get { return skipable; }
            set { skipable = value; }
        }

        public string SpeachTarget
        {
            get;
            set;
        }
        
        public SpeachAction()
        {
            // These defaults match those FromXml applies: a delay of 0.5 and skippable.
            text = new AssetRef(PoolManager.Instance.GetPool<SpokenTextPool>());
            delay = 0.5f;
            skipable = true;
        }

        protected override void Start()
        {
            if (text.ReferencedAsset != null)
            {
                printText = (text.ReferencedAsset as SpokenTextAsset).ToString();
            }
            else {
                printText = "*** MISSING TEXT ASSET ('"+text.AssetId+"') ***";
            }
            GalsaNia.Game.Core.Game.Logger.Instance.LogAssetUsed(this.text.ReferencedAsset, printText);
        }

        public Color TextColor
        {
            get
            {
                // Without a resolved text this returns the fixed color (1, 0, 0, 1). A text
                // without a resolved speaker gives the default Color.
                if (text.ReferencedAsset == null)
                    return new Color(1, 0, 0, 1);
                if ((text.ReferencedAsset as SpokenTextAsset).Speaker.ReferencedAsset != null)
                    return ((text.ReferencedAsset as SpokenTextAsset).Speaker.ReferencedAsset as Character).SpeechColor;
                return new Color();
            }
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["textref"] != null)
            {
                text.AssetId = node.Attributes["textref"].Value;
            }

            if (node.Attributes["speachtarget"] != null)
            {
                this.SpeachTarget = node.Attributes["speachtarget"].Value;
            }
            
            // Resetting before each optional read means a node without delay gets 0.5 even if the
            // instance held another value. InvariantCulture makes "0.25" parse the same under any
            // system locale.
            delay = 0.5f;
            if (node.Attributes["delay"] != null)
            {
                delay = float.Parse(node.Attributes["delay"].Value, CultureInfo.InvariantCulture);
            }

            skipable = true;
            if (node.Attributes["skip"] != null)
            {
                skipable = bool.Parse(node.Attributes["skip"].Value);
            }

            X = -1;
            if (node.Attributes["x"] != null)
            {
                X = float.Parse(node.Attributes["x"].Value, CultureInfo.InvariantCulture);
            }

            Y = -1;
            if (node.Attributes["y"] != null)
            {
                Y = float.Parse(node.Attributes["y"].Value, CultureInfo.InvariantCulture);
            }

            // Placement is manual only with both coordinates. For example, x="120" alone sets X to
            // 120 and leaves Y at -1.
            if ((node.Attributes["x"] != null) && (node.Attributes["y"] != null))
                ManualPalcement = true;

            // Only presence is checked, so hidden="false" still hides, and hidden wins over
            // forceShow when both are present.
            if (node.Attributes["hidden"] != null)
            {
                Show = ShowMode.Hide;
            }
            else
            {
                if (node.Attributes["forceShow"] != null)
                    Show = ShowMode.ForceShow;
                else
                    Show = ShowMode.Default; 
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("textref", text.AssetId);
            if(SpeachTarget != null && SpeachTarget != "")
                node.SetAttribute("speachtarget", SpeachTarget);
            // delay is always written. skip appears only as "False", which bool.Parse reads back.
            node.SetAttribute("delay", delay.ToString(CultureInfo.InvariantCulture));
            if (!skipable)
            {
                node.SetAttribute("skip", skipable.ToString());
            }
            if (ManualPalcement)
            {
                node.SetAttribute("x", X.ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("y", Y.ToString(CultureInfo.InvariantCulture));
            }

            if (Show == ShowMode.Hide)
            {
                node.SetAttribute("hidden", "true");
            }
            else if (Show == ShowMode.ForceShow)
            {
                node.SetAttribute("forceShow", "true");
            }
        }

        public override bool UsesAsset(Asset a)
        {
            // Compares by reference against the resolved text asset, then falls back to the base
            // class check.
            return this.Text.ReferencedAsset == a || base.UsesAsset(a);
        }

        public override void Skip()
        {
            // A non-skippable speech ignores Skip entirely.
            if (skipable)
            {
                Done = true;
            }
        }

        public override string GetInfotext()
        {
            return printText;
        }

        public override void ReplaceId(string oldId, string newId)
        {
            // Only the text reference is renamed; SpeachTarget is left as it is.
            if (text.AssetId == oldId)
            {
                text.AssetId = newId;
            }
        }
    }
}
