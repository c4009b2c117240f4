/*
 * Base class for animation behaviours on a GameObject's legacy Animation component. Each subclass
 * supplies playback, timing and visual-state methods. The base class receives the SceneManager and
 * SoundManager through SetComponent and uses them in SetAnimationEvent, which parses an animation
 * event string and passes it to one of those managers. It also provides frame sampling and an
 * AnimationStarted event that subclasses raise when playback begins.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public abstract class AbstractAnimationProvider : MonoBehaviour, IApplicationComponentBehaviour<SceneManager>, IApplicationComponentBehaviour<SoundManager>
    {
        /// <summary>
        /// Handlers are added and removed with += and -= on this EventUtil and are invoked with the
        /// GameObject, this provider and the animation name.
        /// </summary>
        public EventUtil<AnimationStartedEventHanlder> AnimationStarted = new EventUtil<AnimationStartedEventHanlder>();

        /// <summary>
        /// Injected through SetComponent; may still be null when events arrive, and each dispatch
        /// branch checks for that.
        /// </summary>
        protected SceneManager _sceneManager;
        protected SoundManager _soundManager;

        public abstract void PrepareAnimation(String name, bool playTransitionAnimation=true);
        public abstract bool CanPlayAnimation(String name);
        public abstract void PlayAnimation(String name, bool force = false, ApplicationActionCompleteCallback onComplete = null);
        public abstract bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot);
        public abstract bool HasAnimation(String animationName);

        public abstract bool IsPlaying(String name);
        public abstract float GetTime(String name);
        public abstract void ForceTime(String name, float t);

        public abstract IEnumerable<String> GetAnimations();


        public abstract void SetVisualState(String name, bool force, ApplicationActionCompleteCallback onComplete);
        public abstract String[] GetVisualStatesInfo();
        public abstract void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler);

        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
        }

        public void SetComponent(SoundManager component)
        {
            _soundManager = component;
        }

        public virtual void CancelAnimation(String name)
        {
        }

        /// <summary>
        /// Meant to be the target of animation events, with the whole event stored as one string.
        /// AnimationEventUtil splits that string into a type and positional arguments.
        /// </summary>
        public void SetAnimationEvent(String eventData)
        {
            // Only logged in the editor; name here is the GameObject's name and the frame count
            // helps order events.
            if (Application.isEditor)
                Debug.Log("[AnimEvent] <" + Time.frameCount + "> '" + eventData + "' (" + name + ")");

            if (_sceneManager == null)
                Debug.LogWarning("Unable to handle AnimationEvent '" + eventData + "': SceneManager is not set!");
            if(_sceneManager != null && (_sceneManager.IsLoading || _sceneManager.Application.ApplicationState == ApplicationState.Loading))
                Debug.Log("Unable to handle AnimationEvent '" + eventData + "': currently loading");

            var animEvent = new AnimationEventUtil(eventData);
            // Types not listed in the switch are ignored.
            switch(animEvent.Type)
            {
                case AnimationEventUtil.AnimationEventType.Staging:
                    // Argument 0 is passed as a sequence event to the current game context's
                    // sequence player.
                    if (_sceneManager != null)
                        _sceneManager.Application.GameContext.SequencePlayer.SendSequenceEvent(animEvent.GetArgument(0));
                    break;
                case AnimationEventUtil.AnimationEventType.Visibility:
                    // Argument 0 names the object and argument 1 is read as a bool for its enabled
                    // state.
                    if (_sceneManager != null)
                        _sceneManager.SetObjectEnabled(animEvent.GetArgument(0), animEvent.GetBoolArgument(1));
                    break;
                case AnimationEventUtil.AnimationEventType.Attachment:
                    // Attaches the object named by argument 0 to the object named by argument 1.
                    if (_sceneManager != null)
                        _sceneManager.AttachObjectTo(animEvent.GetArgument(0), animEvent.GetArgument(1));
                    break;
                case AnimationEventUtil.AnimationEventType.Sfx:
                    // Arguments 0 and 1 are passed to PlayEventSound as strings; argument 2 is
                    // parsed as a float with float.Parse. No completion callback is passed.
                    if (_soundManager != null)
                        _soundManager.PlayEventSound(animEvent.GetArgument(0), animEvent.GetArgument(1), float.Parse(animEvent.GetArgument(2)), null);
                    break;
            }
        }

        public void PlaySound(String eventName)
        {

        }

        /// <summary>
        /// Stops all playback on the Animation component, then poses the object. With a known clip
        /// name it samples that clip at the given time in seconds. With a null or unknown name it
        /// samples the Animation component's current states.
        /// </summary>
        public void SetAnimationFrame(String animationName, float time)
        {
            animation.Stop();
            if(animationName != null)
            {
                AnimationClip clip = animation.GetClip(animationName);
                if(clip != null)
                {
                    gameObject.SampleAnimation(clip, time);
                    return;
                }
            }
            animation.Sample();
        }

        public void RegisterAnimationStartedEvent(AnimationStartedEventHanlder handler)
        {
            this.AnimationStarted += handler;
        }

        public void UnregisterAnimationStartedEvent(AnimationStartedEventHanlder handler)
        {
            this.AnimationStarted -= handler;
        }

        protected void RaiseAnimationStarted(String animationName)
        {
            // The argument order gameObject, this, animationName is what subscribed handlers
            // receive.
            AnimationStarted.Invoke(new object[] { gameObject, this, animationName });
        }


        public virtual bool IsLocalAnimation(String animationName)
        {
            return false;
        }

        /// <summary>
        /// The default reports no clip and sets both outputs to null; subclasses with their own
        /// clip lookup override it.
        /// </summary>
        public virtual bool GetAnimation(String name, out AnimationClip clip, out AnimationReference refenrece)
        {
            clip = null;
            refenrece = null;
            return false;
        }


        internal virtual bool IsPlayingLocalAnimation()
        {
            return false;
        }
    }
}
