/*
 * Wraps a topic's XML state element and exposes its active flag and its sequence and title
 * references as properties that read and write the attributes directly.
 */
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
	public class TopicState
	{	
		private XmlElement dataNode;

		/// <summary>
		/// The setter writes True or False, which bool.Parse reads back.
		/// </summary>
		public bool Active
		{
			get { return bool.Parse(dataNode.Attributes["active"].Value); } 
			set { dataNode.Attributes["active"].Value=value.ToString(); }
		}

		public string SequenceRef
		{
			get { return dataNode.Attributes["sequenceref"].Value; }
			set { dataNode.Attributes["sequenceref"].Value=value; }
		}
	
		public string TitleRef
		{
			get { return dataNode.Attributes["titleref"].Value; }
			set { dataNode.Attributes["titleref"].Value=value; }
		}
		
		
		/// <summary>
		/// Missing attributes are filled with none, none and false, so the getters find every
		/// attribute they read.
		/// </summary>
		public TopicState(XmlElement node)
		{
			dataNode=node;
			
			if(dataNode.Attributes["sequenceref"]==null)
				dataNode.SetAttribute("sequenceref", "none");
			if(dataNode.Attributes["titleref"]==null)
				dataNode.SetAttribute("titleref", "none");
			if(dataNode.Attributes["active"]==null)
				dataNode.SetAttribute("active","false");
		}

		public override string ToString()
		{
			return "TopicState";
		}
	}
}
