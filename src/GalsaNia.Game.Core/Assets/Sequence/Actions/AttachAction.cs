/*
 * A sequence action that persists a scene object id and an attachment id as the XML attributes
 * sceneObjectId and attachmentId. It adds no Start override, so its run-time behaviour is
 * InstantAction's.
 */
using System;


using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;


namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Attaches the given Attachment to the given SceneObject
    /// </summary>
    [ActionType("AttachAction")]
    public class AttachAction : InstantAction
    {       

        public String SceneObjectId { get; set; }

        public String AttachmentId { get; set; }
        



        public override string Type
        {
            get { return "AttachAction"; }
        }
        
        
        public AttachAction()        
        {}
		
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Both attributes are required here: a missing one yields a null from the indexer, and
            // reading Value on it throws.
            SceneObjectId = node.Attributes["sceneObjectId"].Value;
            AttachmentId = node.Attributes["attachmentId"].Value;
            

        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("attachmentId", AttachmentId);
        }
    }
}
