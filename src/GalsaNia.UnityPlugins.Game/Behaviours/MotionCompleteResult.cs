using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	/// <summary>
	/// DEPRECATED - DO NOT USE IN BOUT2
	/// </summary>
	[Obsolete ("DEPRECATED - DO NOT USE IN BOUT2")]
	public enum MotionCompleteResult
	{ 
		/// <summary>
		/// Obsolete without an error flag, so uses compile with only a warning.
		/// </summary>
		Done,
		Canceled,
		Impossible
	}
}
