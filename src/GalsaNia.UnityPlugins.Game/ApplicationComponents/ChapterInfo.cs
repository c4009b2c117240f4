using System;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// A chapter of an episode, read from the episode.xml: &lt;chapter name="..." startscene="..."/&gt;
	/// </summary>
	public class ChapterInfo
	{
		public string ChapterName { get; private set; }
		public string StartScene { get; private set; }

		public ChapterInfo ()
		{
			ChapterName = "";
			StartScene = "";
		}

		public void FromXml (XmlElement node)
		{
			// GetAttribute returns an empty string for a missing attribute, so both properties
			// never become null.
			ChapterName = node.GetAttribute ("name");
			StartScene = node.GetAttribute ("startscene");
		}
	}
}
