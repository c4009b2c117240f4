/*
 * Describes starting a music theme as an instant sequence action whose settings travel as XML
 * attributes. FromXml keeps the constructor defaults for any attribute that is absent, and ToXml
 * writes them back, so reading its output restores the same values.
 */
using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action starts a music theme.
    /// </summary>
    [ActionType("PlayMusicAction")]
    public class PlayMusicAction : InstantAction
    {
        /// <summary>
        /// The id of the music to play
        /// </summary>
        public string MusicId { get; set; }

        /// <summary>
        /// The music with the highest priority is the one heard
        /// </summary>
        public int Priority { get; set; }

        public float Volume { get; set; }

        /// <summary>
        /// Fade time in seconds
        /// </summary>
        public float Fade { get; set; }

        public bool Loop { get; set; }

        public override string Type
        {
            get { return "PlayMusicAction"; }
        }

        /// <summary>
        /// Defaults are an empty music id, full volume and looping on; Priority and Fade stay 0.
        /// </summary>
        public PlayMusicAction()
        {
            MusicId = "";
            Volume = 1.0f;
            Loop = true;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["musicId"] != null)
                MusicId = node.Attributes["musicId"].Value;
            if (node.Attributes["priority"] != null)
                Priority = Int32.Parse(node.Attributes["priority"].Value);
            if (node.Attributes["volume"] != null)
                Volume = Single.Parse(node.Attributes["volume"].Value, CultureInfo.InvariantCulture);
            if (node.Attributes["fade"] != null)
                Fade = Single.Parse(node.Attributes["fade"].Value, CultureInfo.InvariantCulture);
            // Boolean.Parse accepts "True" or "false" in any letter case; other text throws
            // FormatException.
            if (node.Attributes["loop"] != null)
                Loop = Boolean.Parse(node.Attributes["loop"].Value);
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("musicId", MusicId);
            node.SetAttribute("priority", Priority.ToString());
            node.SetAttribute("volume", Volume.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("fade", Fade.ToString(CultureInfo.InvariantCulture));
            // loop is only written when false, as "False"; a missing attribute reads back as the
            // default true, so looping themes round-trip without it.
            if (!Loop) node.SetAttribute("loop", Loop.ToString());
        }
    }
}
