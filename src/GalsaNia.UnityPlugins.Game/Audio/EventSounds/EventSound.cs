using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;

namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{
    /// <summary>
    /// Object describing the essential settings for an event sound.
    /// </summary>
    [Serializable]
    public class EventSound
    {
        /// <summary>
        /// The (logic) event ID.
        /// </summary>
        public string eventId;

        /// <summary>
        /// The sound ID.
        /// </summary>
        public string soundId;

        /// <summary>
        /// The priority of the sound. Ranges from 0 (highest) to 256 (lowest)
        /// </summary>
        public int priority;

        /// <summary>
        /// The (absolute) volume of the sound. Ranges from 0 to 1.
        /// </summary>
        public float volume;

        /// <summary>
        /// Applies this settings to the source and returns whether or not we need to play the sound.
        /// </summary>
        /// <param name="source">The unity object to apply the settings to.</param>
        public virtual bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            // Assigned unchanged; Unity treats lower values as more important.
            source.priority = priority;
            // Multiplies rather than assigns, so the source keeps any volume it already had. For
            // example, 0.8 on the source and 0.5 here gives 0.4. Applying the settings twice
            // compounds the reduction.
            source.volume *= volume;
            return true;
        }
    }

    /// <summary>
    /// Special subclass for 2D sounds.
    /// </summary>
    [Serializable]
    public class EventSound2d : EventSound
    {
        /// <summary>
        /// The sound pan. Ranges from -1 (left) to +1 (right).
        /// </summary>
        public float pan;

        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            // A pan level of 0 turns off 3D positioning, so the stereo pan below decides where the
            // sound is heard.
            source.panLevel = 0;
            source.pan = pan;
            return base.ApplySettings(source, app);
        }
    }

    /// <summary>
    /// Special subclass for 3D sounds with a defined location.
    /// </summary>
    [Serializable]
    public class EventSoundLocationed : EventSound
    {
        /// <summary>
        /// The location reference string.
        /// </summary>
        public string location;

        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            // Picks the scene's EventSoundSource whose positionName matches location.
            EventSoundSource spawn = app.SceneManager.FindBehaviour<EventSoundSource>(src => src.positionName == location);
            if (spawn != null)
            {
                // Parenting makes the sound follow the source object as it moves.
                source.transform.parent = spawn.transform;
                source.transform.localPosition = Vector3.zero;
                return base.ApplySettings(source, app);
            }
            else
            {
                // With no matching source, base settings are not applied and false tells the
                // caller not to play.
                Debug.LogWarning("The EventSound Source '" + location + "' was not found!");
                return false;
            }
        }
    }

    /// <summary>
    /// Special subclass for a 3D Sound relative to the camera.
    /// </summary>
    [Serializable]
    public class EventSoundRelative : EventSound
    {
        /// <summary>
        /// X position relative to the camera pivot.
        /// </summary>
        public float x;

        /// <summary>
        /// Y position relative to the camera pivot.
        /// </summary>
        public float y;

        /// <summary>
        /// Z position relative to the camera pivot.
        /// </summary>
        public float z;

        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            Game.SceneObjects.SceneCamera camera = app.CameraManager.CurrentCamera;
            // Parented to the camera, so the offset stays fixed relative to the view as the camera
            // moves.
            source.transform.parent = camera.GameObject.transform;
            source.transform.localPosition = new Vector3(x, y, z);
            return base.ApplySettings(source, app);
        }
    }
}
