/*
 * Plays clips from the legacy Animation component and stores named visual states, each of which
 * poses the object on one frame of a clip. Awake makes sure there is a "<clip>@end" state for
 * every clip on the component. When a clip finishes, PlayAnimation uses that state to hold the
 * object on the clip's last frame. Visual states are applied by sampling through
 * SetAnimationFrame, and listeners are told through the VisualStateChanged event.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [RequireComponent(typeof(Animation))]
    [AddComponentMenu("GalsaNia/Animation/Simple Animation Player")]
    public class SimpleAnimationController : AbstractAnimationProvider
    {
        [Serializable]
        public class SimpleVisualStateData
        {
            /// <summary>
            /// Chooses which time SetVisualState samples: a given frame, time zero, or the clip
            /// length.
            /// </summary>
            public enum IdleFrameMode
            {
                Frame,
                Beginning,
                End
            }
            public String Name;
            public AnimationClip Animation;
            public IdleFrameMode FrameMode;
            /// <summary>
            /// Only read in Frame mode, where it is divided by the clip's frame rate to get
            /// seconds.
            /// </summary>
            public int Frame;
        }

        /// <summary>
        /// Set in the inspector and extended in Awake; lookups by name return the first entry that
        /// matches.
        /// </summary>
        public List<SimpleVisualStateData> visualStates;
        public EventUtil<VisualStateChangedEventHandler> VisualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

        public void Awake()
        {
            // A state named "<clip>@end" that is already in the list is left as it is, so
            // hand-made end states keep their settings.
            foreach(AnimationState state in animation)
            {
                String name = state.name + "@end";
                if(!visualStates.Exists(item => item.Name == name))
                {
                    SimpleVisualStateData data = new SimpleVisualStateData();
                    data.Animation = state.clip;
                    data.FrameMode = SimpleVisualStateData.IdleFrameMode.End;
                    data.Name = name;
                    visualStates.Add(data);
                }
            }
        }

        public override bool CanPlayAnimation(string name)
        {
            // Accepts every name; PlayAnimation still reports Failed for a clip that does not
            // exist.
            return true;
        }

        public override void PrepareAnimation(String name, bool playTransitionAnimations=true)
        {
        }

        public override bool HasAnimation(String name)
        {
            return animation.GetClip(name) != null;
        }

        public override IEnumerable<String> GetAnimations()
        {
            foreach (AnimationState state in animation)
            {
                yield return state.name;
            }
        }

        public override bool IsPlaying(String name)
        {
            return animation.IsPlaying(name);
        }


        public override float GetTime(String name)
        {
            // An unknown name gives 0 instead of an error.
            AnimationState state = animation[name];
            if(state != null)
                return state.time;
            return 0.0f;
        }

        public override void ForceTime(String name, float t)
        {
            AnimationState state = animation[name];
            if(state != null)
            {
                // Setting the time alone does not move the object, so the clip is also sampled at
                // once at that time.
                state.time = t;
                gameObject.SampleAnimation(state.clip, t);
            }
        }

        public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            // Reports no origin, with zero position and identity rotation.
            return false;
        }

        public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            // The clip is checked here, before the coroutine starts, so a missing clip reports
            // Failed at once.
            if(animation.GetClip(name) != null)
                StartCoroutine(AsyncPlayAnimation(name, force, onComplete));
            else
                if(onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
        }

        IEnumerator AsyncPlayAnimation(String name, bool force, ApplicationActionCompleteCallback onComplete = null)
        {
            // A forced play stops whatever is running and starts the clip at once. Otherwise it
            // cross-fades from the current animation.
            if(force)
            {
                if (animation.isPlaying)
                    animation.Stop();
                animation.Play(name);
            }
            else
                animation.CrossFade(name);
            RaiseAnimationStarted(name);
            // Polled once per frame at end of frame; a clip that loops never gets past this loop.
            while(animation.IsPlaying(name))
            {
                yield return new WaitForEndOfFrame();
            }
            // The end state that Awake added for this clip holds the object on the clip's last
            // frame after playback.
            SetVisualState(name + "@end", false, null);
            if(onComplete != null)
                onComplete(ApplicationActionResult.Success);
        }

        public override void SetVisualState(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            SimpleVisualStateData data = visualStates.Find(s => s.Name == name);
            if (data != null)
            {
                if(data.Animation == null)
                {
                    Debug.LogWarning(string.Format("The VisualState '{0}' at '{1}' has no animation.", name, this.name));
                    return;
                }
                // Frame mode converts the frame number to seconds, for example frame 15 of a 30
                // fps clip samples at 0.5 s. End samples at the clip length.
                if (data.FrameMode == SimpleVisualStateData.IdleFrameMode.Frame)
                    SetAnimationFrame(data.Animation.name, ((float)data.Frame) / data.Animation.frameRate);
                else if (data.FrameMode == SimpleVisualStateData.IdleFrameMode.Beginning)
                    SetAnimationFrame(data.Animation.name, 0.0f);
                else if (data.FrameMode == SimpleVisualStateData.IdleFrameMode.End)
                    SetAnimationFrame(data.Animation.name, data.Animation.length);
                // Raised only after the pose has been sampled; a state without an animation
                // returns before this point and does not call onComplete.
                RaiseVisualStateChanged(name);
                if(onComplete != null)
                    onComplete(ApplicationActionResult.Success);

            }
            else
            {
                // An unknown state with no callback is ignored without any log.
                if(onComplete != null)
                {
                    onComplete(ApplicationActionResult.Failed);
                    Debug.LogWarning(string.Format("The VisualState '{0}' is unknown at '{1}'", name, this.name));
                }
            }
        }

        public void ActivateAllParticleEmitters()
        {
            // ParticleSystemPersistence components are activated first, and then any particle
            // system in the children that is not playing is started.
            var childParticlesToBeActivated = GetComponentsInChildren<ParticleSystemPersistence>();
            foreach (var childParticle in childParticlesToBeActivated)
            {
                childParticle.ActivateParticleSystem();
            }

            var particles = GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                if (!particle.isPlaying)
                {
                    particle.Play();
                }
            }
        }

        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
        {
            VisualStateChanged += handler;
        }

        protected void RaiseVisualStateChanged(String newState)
        {
            VisualStateChanged.Invoke(new object[] { this, newState });
        }

        public override String[] GetVisualStatesInfo()
        {
            var list = new List<string>();
            // Names come back in list order, with the "@end" states added in Awake included.
            foreach(var data in visualStates)
                list.Add(data.Name);
            return list.ToArray();
        }
    }
}
