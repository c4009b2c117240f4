using System.Collections;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	/// <summary>
	/// Scene behaviour of the platform plug-in that mounts the Android expansion files (OBB).
	/// </summary>
	public abstract class AbstractOBBInterface : MonoBehaviour {

		public abstract string GetMainOBBPath();

		public abstract string GetPatchOBBPath();

		/// <summary>
		/// Returned as an enumerator so the mount can run as a Unity coroutine spread over frames.
		/// </summary>
		public abstract IEnumerator InitOBBAsync();
	}
}
