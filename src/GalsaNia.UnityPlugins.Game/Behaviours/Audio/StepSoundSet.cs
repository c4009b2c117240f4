/*
 * A ScriptableObject asset holding separate clip lists for left and right steps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	public class StepSoundSet : ScriptableObject
	{
		public List<AudioClip> leftSounds;

		public List<AudioClip> rightSounds;
	}
}
