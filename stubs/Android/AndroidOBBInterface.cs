// Stand-in for the device's OBB plug-in (Google Play APK expansion files): main and patch OBB are the unpacked data folder.
using System.Collections;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
	public class AndroidOBBInterface : AbstractOBBInterface
	{
		public override string GetMainOBBPath() { return UnityEngine.Application.persistentDataPath + "/Data"; }

		public override string GetPatchOBBPath() { return UnityEngine.Application.persistentDataPath + "/Data"; }

		public override IEnumerator InitOBBAsync() { yield break; }
	}
}
