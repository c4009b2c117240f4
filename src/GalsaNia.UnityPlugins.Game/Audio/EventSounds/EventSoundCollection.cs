/*
 * A ScriptableObject asset that groups sound assets together with three lists of event sounds, one
 * per event sound type.
 */
namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{
    using System.Collections.Generic;
    using UnityEngine;

    public class EventSoundCollection : ScriptableObject
    {
        public List<SoundAsset> assets;
        public List<EventSound2d> events2d;
        public List<EventSoundLocationed> eventsLocationed;
        public List<EventSoundRelative> eventsRelative;
    }
}
