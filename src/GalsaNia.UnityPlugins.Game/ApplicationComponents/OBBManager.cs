/*
 * Finds the scene's AbstractOBBInterface at start-up and turns data locations into URLs and paths.
 * Init passes InitializeOBB to Application.RunAsync. That coroutine keeps the interface alive
 * across scene loads, waits for InitOBBAsync and then calls SetInitialized. It calls
 * SetInitialized even when no interface is found. Outside the editor, the two path getters read
 * the shared OBBInterface field, so they return an empty string until the coroutine has set it.
 */
using System.Collections;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	public class OBBManager : AbstractApplicationComponent {

		/// <summary>
		/// Stays null until InitializeOBB finds an interface, and also when the scene has none.
		/// </summary>
		AbstractOBBInterface OBBInterface = null;

		public OBBManager(AbstractGameApplication application)
			: base(application) {
		}

		public override void Init() {
			Application.RunAsync(InitializeOBB());
		}

		public string GetMainDataPath() {
			if (UnityEngine.Application.isEditor) {
				return "file://" + Application.GetDataPath();
			} else if (OBBInterface != null) {
				//	"jar:file://" + filepath + "!/assets"	でアセットにアクセスすることが可能です。
				return "jar:file://" + OBBInterface.GetMainOBBPath() + "!/assets";
			} else {
				Debug.LogWarning("GetMainDataPath() returns empty string");
				return "";
			}
		}
		public string GetSecondaryDataPath() {
			if (UnityEngine.Application.isEditor) {
				return "file://" + Application.GetDataPath();
			} else if (OBBInterface != null) {
				return "jar:file://" + OBBInterface.GetPatchOBBPath() + "!/assets";
			} else {
				Debug.LogWarning("GetSecondaryDataPath() returns empty string");
				return "";
			}
		}

		public string ManifestPathToPackagePath(string manifestPath) {
			// The main placeholder maps to the packed path for true and the secondary one to
			// false; for example, "%MainData%/a.bin" becomes the packed main path followed by
			// "/a.bin".
			manifestPath = manifestPath.Replace("%MainData%", Application.GetPackedDataPath(true));
			manifestPath = manifestPath.Replace("%SecondaryData%", Application.GetPackedDataPath(false));
			return manifestPath;
		}

		public string ManifestPathToStoragePath(string manifestPath) {
			manifestPath = manifestPath.Replace("%MainData%", Application.GetDataPath());
			// Unlike the packed mapping, both placeholders resolve to the same storage path here.
			manifestPath = manifestPath.Replace("%SecondaryData%", Application.GetDataPath());
			return manifestPath;
		}

		IEnumerator InitializeOBB() {
			OBBInterface = GameObject.FindObjectOfType<AbstractOBBInterface>();
			if (OBBInterface == null) {
				Debug.LogWarning("did not find OBBInterface in scene");
				SetInitialized();
				yield break;
			}
			GameObject.DontDestroyOnLoad(OBBInterface);
			yield return Application.RunAsync(OBBInterface.InitOBBAsync());
			SetInitialized();
		}
	}
}
