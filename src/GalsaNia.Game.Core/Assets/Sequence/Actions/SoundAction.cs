using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// A Sequenceaction that describes a sound to play.
    /// This behavior is directly derived from the SequenceAction class.
    /// </summary>
    [ActionType("PlaySoundAction")]
    public class SoundAction : DynamicTimeAction
    {
        /// <summary>
        /// The id of the sceneobject.
        /// </summary>
        public string SceneObjectId { get; set; }

        /// <summary>
        /// The id of the sound to play
        /// </summary>
        public string SoundId { get; set; }

        /// <summary>
        /// The volume of the sound to play
        /// </summary>
        public float Volume { get; set; }

        /// <summary>
        /// True by default; SoundAction does not use this value itself.
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// The type of the action (SoundAction)
        /// </summary>
        public override string Type
        {
            get { return "PlaySoundAction"; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        public SoundAction()
        {
            // An empty SoundId and full volume are the values kept when the XML leaves out those
            // attributes.
            SoundId = "";
            Volume = 1.0f;
            Blocking = true;
        }

        /// <summary>
        /// Finishes the action immediately.
        /// </summary>
        protected override void Start()
        {
            // The action does not wait for the sound to play; it finishes as soon as it starts.
            Done = true;
        }

        /// <summary>
        /// Loads this object from the given XmlNode.
        /// </summary>
        /// <param name="node">node to load from</param>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["sceneObjectId"] != null)
            {
                SceneObjectId = node.Attributes["sceneObjectId"].Value;
            }
            if (node.Attributes["soundId"] != null)
            {
                SoundId = node.Attributes["soundId"].Value;
            }
            if (node.Attributes["volume"] != null)
            {
                // The invariant culture makes "0.5" parse the same on every system locale,
                // matching the way ToXml writes it.
                Volume = Single.Parse(node.Attributes["volume"].Value, CultureInfo.InvariantCulture);
            }
            if (node.Attributes["blocking"] != null)
            {
                Blocking = Boolean.Parse(node.Attributes["blocking"].Value);
            }
        }

        /// <summary>
        /// Saves this object to the given XmlElement.
        /// </summary>
        /// <param name="node">node to write to</param>
        public override void ToXml(System.Xml.XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("sceneObjectId", SceneObjectId);
            node.SetAttribute("soundId", SoundId);
            // Written with the invariant culture so that FromXml can read it back whatever the
            // locale.
            node.SetAttribute("volume", Volume.ToString(CultureInfo.InvariantCulture));
            // Only false is written; a missing attribute reads back as the default of true.
            if (!Blocking) node.SetAttribute("blocking", Blocking.ToString());
        }
    }
}
