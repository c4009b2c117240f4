/*
 * Instant sequence action that takes a persistent on-screen text off the screen. The text is
 * identified by a reference into the text pool and is stored as the textref XML attribute.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("RemoveOnScreenTextAction")]
    [ActionCategory("Text")]
    public class RemoveOnScreenTextAction : InstantAction
    {
       public override string Type
       {
           get { return "RemoveOnScreenTextAction"; }
       }

       public AssetRef Text
       {
           get;
           set;
       }
        public RemoveOnScreenTextAction() : base() 
        {
           Text = new AssetRef(PoolManager.Instance.GetPool<TextPool>());
        }
        protected override void Start()
        {
            base.Start();
            // Removal is keyed by the referenced text id in the running context's game state.
            context.GameState.RemovePersistentOnScreenText(Text.AssetId);
        }
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            if (node.Attributes["textref"] != null)
            {
                // Without a textref attribute, the id of the reference created in the constructor
                // is kept.
                Text.AssetId = node.Attributes["textref"].Value;
            }
        }
        public override void ToXml(XmlElement node)
        {
            // The text attribute is written before the base class adds its own.
            node.SetAttribute("textref", Text.AssetId);
            base.ToXml(node);
        }

    }
}
