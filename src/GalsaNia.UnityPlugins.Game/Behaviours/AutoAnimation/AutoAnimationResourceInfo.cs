/*
 * Serializable character, chapter and location strings identifying an auto animation resource.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
	[Serializable]
	public class AutoAnimationResourceInfo
	{
		public string character;
		public string chapter;
		public string location;
	}
}
