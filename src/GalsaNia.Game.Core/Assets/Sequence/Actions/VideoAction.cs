using System;
using System.Linq;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions 
{
    [ActionType("VideoAction")]
    public class VideoAction : DynamicTimeAction 
    {
        /// <summary>
        /// Gets or sets the identifier of the referenced video
        /// </summary>
        /// <value>The identifier of the referenced video</value>
        public string VideoId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the type of the action
        /// </summary>
        /// <value>The type of the action</value>
        public override string Type 
        { 
            get { return "VideoAction"; } 
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="VideoAction"/>class
        /// </summary>
        public VideoAction () 
        {
        }
        
        /// <summary>
        /// Starts the action
        /// </summary>
        protected override void Start () 
        {
            base.Start();
            // Nothing is played here. The action is marked done as soon as it starts.
            Done = true;
        }
        
        /// <summary>
        /// Reads the data of this instance from the specified node
        /// </summary>
        /// <param name="node">The xml node to be read from</param>
        public override void FromXml (XmlNode node) 
        {
            base.FromXml(node);
            // The videoId attribute is required. Without it the indexer returns null and reading
            // Value throws.
            this.VideoId = node.Attributes["videoId"].Value;
        }

        /// <summary>
        /// Writes the data of this instance to the specified node
        /// </summary>
        /// <param name="node">The xml node to be written to</param>
        public override void ToXml (XmlElement node) 
        {
            base.ToXml(node);
            node.SetAttribute("videoId", this.VideoId);
        }
    }
}
