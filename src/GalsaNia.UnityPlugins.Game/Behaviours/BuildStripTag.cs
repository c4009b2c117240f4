using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	/// <summary>
	/// Add this script to GameObjects to changes the way asset bundles are built.
	/// 
	/// All GameObject marked with this script need to have unique names!
	/// If you duplicate a GameObject in Unity, you have to give it a new name.
	/// </summary>
	public class BuildStripTag : MonoBehaviour {

		/// <summary>
		/// Asset bundles created for windows or standalon builds will include this object.
		/// </summary>
		public bool windows = false;

		/// <summary>
		/// Asset bundles created for OSX or standalon builds will include this object.
		/// </summary>
		public bool osx = false;

		/// <summary>
		/// Asset bundles created for Linux or standalon builds will include this object.
		/// </summary>
		public bool linux = false;

		/// <summary>
		/// Asset bundles created for PlayStation 3 will include this object.
		/// </summary>
		public bool ps3 = false;

		/// <summary>
		/// Asset bundles created for Xbox 360 will include this object.
		/// </summary>
		public bool xbox360 = false;

		/// <summary>
		/// Asset bundles created for iOS will include this object.
		/// </summary>
		public bool ios = false;

		/// <summary>
		/// Asset bundles created for Android will include this object.
		/// </summary>
		public bool android = false;

	}
}
