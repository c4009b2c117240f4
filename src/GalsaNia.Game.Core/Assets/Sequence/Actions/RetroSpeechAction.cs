/*
 * A timed sequence action that refers to a spoken text asset and holds an append flag, stored in
 * XML as the "textref" and "append" attributes. It reports using an asset when that asset is its
 * spoken text or when the base action uses it.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("RetroSpeechAction")]
    public class RetroSpeechAction : DynamicTimeAction
    {
        public override string Type
        {
            get { return "RetroSpeechAction"; }
        }

        public RetroSpeechAction()
            : base()
        {
            // The reference starts empty but already bound to the spoken text pool, so setting
            // only its id during loading is enough to resolve it.
            this.text = new AssetRef(PoolManager.Instance.GetPool<SpokenTextPool>());
            this.append = false;
        }

        public AssetRef Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public bool Append
        {
            get { return append; }
            set { append = value; }
        }

        private AssetRef text;        
        private bool append;

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["textref"] != null)
            {
                text.AssetId = node.Attributes["textref"].Value;
            }

            if (node.Attributes["append"] != null)
            {
                append = Boolean.Parse(node.Attributes["append"].Value);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("textref", text.AssetId);
            // Append is written only when true. On reading, a missing attribute keeps the current
            // value, which starts as false.
            if (append)
            {
                node.SetAttribute("append", append.ToString());
            }
        }
  
        public override bool UsesAsset(Asset a)
        {            
            if (a is SpokenTextAsset 
                && (SpokenTextAsset)a == text.ReferencedAsset)
            {
                return true;
            }
            return base.UsesAsset(a);
        }
    }
}
