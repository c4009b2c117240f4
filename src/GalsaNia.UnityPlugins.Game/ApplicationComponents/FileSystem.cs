using System.Collections.Generic;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	/// <summary>
	/// File access for paths that may be given as urls ("file://...").
	/// Found files keep the form of the searched directory, so they can be handed to WWW as they are.
	/// </summary>
	public class FileSystem : AbstractApplicationComponent {

		protected const string FILE_PREFIX = "file://";

		public FileSystem(AbstractGameApplication application)
			: base(application) {
		}

		public virtual bool FileExists(string path) {
			return File.Exists(ToLocalPath(path));
		}

		public virtual bool DirectoryExists(string path) {
			return Directory.Exists(ToLocalPath(path));
		}

		public virtual IEnumerable<string> GetFilesInDirectory(string path, string extension, bool recursive) {
			string prefix = path.StartsWith(FILE_PREFIX) ? FILE_PREFIX : "";
			SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			foreach (string file in Directory.GetFiles(ToLocalPath(path), "*." + extension, option))
				yield return prefix + file;
		}

		protected static string ToLocalPath(string path) {
			return path.StartsWith(FILE_PREFIX) ? path.Substring(FILE_PREFIX.Length) : path;
		}
	}
}
