/*
 * Camera shot marker: holds the shot's name, the clip to play when moving to each target shot and
 * special-case tags, plus lookups for those clips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	[AddComponentMenu("GalsaNia/Identifier/Shot")]
	public class ShotIdentifier : MonoBehaviour
	{
		[System.Serializable]
		public class ShotTransition
		{
			public string		targetShot;
			public AnimationClip	transitionAnimation;
			
			public ShotTransition() {}
			
			public ShotTransition(string target, AnimationClip clip)
			{
				targetShot = target;
				transitionAnimation = clip;
			}
		}
		
		public string						shotName;						// name of the shot, can be inserted into Lua script
		public List<ShotTransition>		transitions;
		public List<string>				specialCaseTags;
		
		public AnimationClip GetAnimationForTargetShot( string shot)
		{
			// The first transition whose target matches wins; null when none matches.
			var st = transitions.Find(shotTransition => shotTransition.targetShot == shot);
			if (st != null)
				return st.transitionAnimation;
			
			return null;
		}

		public bool IsAnimated
		{
			// Checks the Animation component on this same GameObject, not the one passed to
			// GetDefaultAnimation.
			get { return animation != null && animation.GetClipCount() > 0; }
		}
		

		internal AnimationClip GetDefaultAnimation(Animation camAnimComp)
		{
			if (camAnimComp != null && camAnimComp.GetClipCount() > 0)
			{
				var it = camAnimComp.GetEnumerator();
				// Returns the clip of the first AnimationState the component enumerates, or null
				// if it has no clips.
				if (it.MoveNext())
				{
					AnimationState current = it.Current as AnimationState;
					return current.clip;
				}
			}
			return null;
		}
	}
}
