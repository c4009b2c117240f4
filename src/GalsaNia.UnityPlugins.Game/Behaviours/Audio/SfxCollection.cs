using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	/// <summary>
	/// The event sounds of a scene, looked up by name.
	/// </summary>
	[AddComponentMenu("GalsaNia/Audio/Sfx Collection")]
	public class SfxCollection : MonoBehaviour
	{
		[System.Serializable]
		public class Sfx
		{
			public string Name;
			public AudioClip Clip;
		}

		public Sfx[] SfxClips = null;

		/// <summary>
		/// Returns the sfx of that name, else a random one of the variants whose names start with it.
		/// </summary>
		public Sfx GetSfx(string name)
		{
			if (SfxClips != null && SfxClips.Length > 0)
			{
				// An exact name wins. Entries without a clip are skipped.
				Sfx sfx = System.Array.Find(SfxClips, s => s != null && s.Clip != null && s.Name.Equals(name));
				if (sfx != null)
					return sfx;

				// Prefix match: "hit" picks randomly among entries such as "hit1" and "hit2". The
				// upper bound of Random.Range is exclusive, so every index can be chosen.
				Sfx[] choices = System.Array.FindAll(SfxClips, s => s != null && s.Clip != null && s.Name.StartsWith(name));
				if (choices.Length > 0)
					return choices[Random.Range(0, choices.Length)];
			}
			return null;
		}
	}
}
