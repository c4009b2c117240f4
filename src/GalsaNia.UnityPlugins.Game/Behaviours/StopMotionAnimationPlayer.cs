/*
 * Changes playback for the clip names listed in affectedAnimations. Instead of playing them
 * normally, it samples them in fixed time steps so they move in a stepped, stop-motion way. Other
 * names go to the base controller. The stepped path ignores force and, like the base class, ends
 * on the clip's "@end" visual state.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class StopMotionAnimationPlayer : SimpleAnimationController
    {
        public List<string> affectedAnimations;

        public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            if(affectedAnimations.Contains(name))
                StartCoroutine(AsyncPlayStopMotionAnimation(name, force, onComplete));
            else
                base.PlayAnimation(name, force, onComplete);
        }

        /// <summary>
        /// Both the size of the step in clip time and the real time each pose is held, in seconds.
        /// </summary>
        public float sampelRate = 1.0f;
        IEnumerator AsyncPlayStopMotionAnimation(String name, bool force, ApplicationActionCompleteCallback onComplete = null)
        {
            AnimationClip clip = animation.GetClip(name);
            float time = 0.0f;
            // With a 2.5 s clip and a rate of 1, poses are sampled at 0, 1 and 2. Each is held for
            // one second, and then the "@end" state samples the last frame at 2.5.
            while(time < clip.length)
            {
                gameObject.SampleAnimation(clip, time);
                yield return new WaitForSeconds(sampelRate);
                time += sampelRate;
            }
            SetVisualState(name + "@end", false, null);
            if(onComplete != null)
                onComplete(ApplicationActionResult.Success);
        }

    }
}
