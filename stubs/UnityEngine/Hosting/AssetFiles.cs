// The files behind Resources, AssetBundle and level loads in the UnityEngine stand-in: text, images, sounds, prefab and asset XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml;

namespace UnityEngine.Hosting
{
	/// <summary>
	/// Resources, bundle and level content comes from loose files on disk rather than from Unity's
	/// built asset data. Find lists the "&lt;name&gt;.&lt;kind&gt;" files for a path, and Load
	/// takes the first, in ordinal order, whose kind fits the requested type. LoadFile reads that
	/// file once and caches it by path while the object lives. Prefabs, assets and scenes are XML
	/// filled in by reflection; images become blank textures and sounds become silent clips. A
	/// ScriptableObject read during a load gets Awake and OnEnable when a file load finishes with
	/// no other load still running.
	/// </summary>
	internal static class AssetFiles
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static readonly List<ScriptableObject> s_ToWake = new List<ScriptableObject>();
		static readonly string[] s_Kinds = { ".prefab.xml", ".asset.xml", ".unity.xml", ".txt", ".xml", ".csv", ".bytes", ".json", ".png", ".jpg", ".wav", ".ogg", ".mp3" };

		static Type KindType(string kind)
		{
			switch (kind)
			{
				case ".prefab.xml": return typeof(GameObject);
				case ".asset.xml": return typeof(Object);
				case ".png": case ".jpg": return typeof(Texture2D);
				case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
				case ".unity.xml": return null;
				default: return typeof(TextAsset);
			}
		}

		static string Kind(string fileName, string stem)
		{
			if (!fileName.StartsWith(stem + ".", StringComparison.OrdinalIgnoreCase)) return null;
			string rest = fileName.Substring(stem.Length).ToLowerInvariant();
			return Array.IndexOf(s_Kinds, rest) >= 0 ? rest : null;
		}

		// files "<root>/<path>.<kind>", the folders matched without regard to case as Unity does
		internal static string[] Find(string root, string path)
		{
			string[] parts = path.Replace('\\', '/').Split('/');
			string dir = root;
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Directory.Exists(dir) ? Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
			if (dir == null || !Directory.Exists(dir)) return new string[0];
			string[] files = Array.FindAll(Directory.GetFiles(dir), f => Kind(Path.GetFileName(f), parts[parts.Length - 1]) != null);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		internal static Object Load(string root, string path, Type type)
		{
			foreach (string file in Find(root, path))
			{
				Type made = KindType(Kind(Path.GetFileName(file), Path.GetFileName(path)));
				bool component = made == typeof(GameObject) && typeof(Component).IsAssignableFrom(type);
				if (made == null || !component && !type.IsAssignableFrom(made) && !made.IsAssignableFrom(type)) continue;
				Object o = LoadFile(file, Path.GetFileName(path));
				if (component && o != null) o = ((GameObject)o).GetComponent(type);
				if (o != null && type.IsInstanceOfType(o)) return o;
			}
			return null;
		}

		static Object LoadFile(string file, string name)
		{
			Object o;
			if (s_Cache.TryGetValue(file, out o) && o) return o;
			PlayerLoop.s_LoadingAssets++;
			try
			{
				string kind = Kind(Path.GetFileName(file), name);
				o = Read(file, kind);
				if (o != null) o.m_Name = Path.GetFileName(file).Substring(0, Path.GetFileName(file).Length - kind.Length);
			}
			finally
			{
				PlayerLoop.s_LoadingAssets--;
			}
			s_Cache[file] = o;
			if (PlayerLoop.s_LoadingAssets == 0)
			{
				ScriptableObject[] wake = s_ToWake.ToArray();
				s_ToWake.Clear();
				foreach (ScriptableObject so in wake)
					PlayerLoop.Wake(so);
			}
			return o;
		}

		static Object Read(string file, string kind)
		{
			switch (kind)
			{
				case ".prefab.xml": return ReadPrefab(Xml(file));
				case ".asset.xml": return ReadAsset(Xml(file));
				case ".png": case ".jpg": return ReadImage(File.ReadAllBytes(file));
				case ".wav": case ".ogg": case ".mp3": return ReadSound(File.ReadAllBytes(file), Path.GetFileName(file));
				default: return new TextAsset { m_Bytes = File.ReadAllBytes(file) };
			}
		}

		static XmlElement Xml(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc.DocumentElement;
		}

		internal static string Decode(byte[] bytes)
		{
			using (StreamReader r = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
				return r.ReadToEnd();
		}

		// a blank texture of the PNG's or JPEG's size (4x4 when the header says nothing)
		static Texture2D ReadImage(byte[] b)
		{
			int w = 4, h = 4;
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
			{
				w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
				h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
			}
			else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
				for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
					if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
					{
						h = b[i + 5] << 8 | b[i + 6];
						w = b[i + 7] << 8 | b[i + 8];
						break;
					}
			return new Texture2D(w, h);
		}

		// a silent clip: the length of a WAV's data, else one second
		static AudioClip ReadSound(byte[] b, string file)
		{
			int channels = 1, frequency = 44100, bits = 16, samples = 44100;
			if (b.Length > 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF")
				for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4))
				{
					string id = Encoding.ASCII.GetString(b, i, 4);
					if (id == "fmt ")
					{
						channels = BitConverter.ToInt16(b, i + 10);
						frequency = BitConverter.ToInt32(b, i + 12);
						bits = BitConverter.ToInt16(b, i + 22);
					}
					else if (id == "data")
					{
						samples = BitConverter.ToInt32(b, i + 4) / Math.Max(1, channels * bits / 8);
						break;
					}
				}
			return AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples, channels, frequency, false);
		}

		static GameObject ReadPrefab(XmlElement root)
		{
			List<KeyValuePair<object, XmlElement>> fields = new List<KeyValuePair<object, XmlElement>>();
			GameObject go = ReadGameObject(root, null, fields);
			foreach (KeyValuePair<object, XmlElement> f in fields)
				SetFields(f.Key, f.Value, go);
			return go;
		}

		static GameObject ReadGameObject(XmlElement e, Transform parent, List<KeyValuePair<object, XmlElement>> fields)
		{
			GameObject go = new GameObject(Attr(e, "name") ?? "GameObject") { m_Tag = Attr(e, "tag") ?? "Untagged", layer = int.Parse(Attr(e, "layer") ?? "0"), m_ActiveSelf = Attr(e, "active") != "false" };
			Transform t = go.m_Transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			t.localPosition = (Vector3)Convert(Attr(e, "position") ?? "0,0,0", typeof(Vector3));
			t.localRotation = (Quaternion)Convert(Attr(e, "rotation") ?? "0,0,0", typeof(Quaternion));
			t.localScale = (Vector3)Convert(Attr(e, "scale") ?? "1,1,1", typeof(Vector3));
			List<Component> made = new List<Component>();
			foreach (XmlNode node in e.ChildNodes)
			{
				XmlElement c = node as XmlElement;
				if (c == null) continue;
				if (c.Name == "GameObject")
				{
					ReadGameObject(c, t, fields);
					continue;
				}
				Type type = FindType(Attr(c, "type"), typeof(Component));
				if (type == null)
				{
					Debug.LogWarning("The referenced script (" + Attr(c, "type") + ") on this Behaviour is missing!");
					continue;
				}
				Component comp = go.GetComponent(type);
				if (comp == null || made.Contains(comp)) comp = go.AddComponent(type);
				made.Add(comp);
				fields.Add(new KeyValuePair<object, XmlElement>(comp, c));
				foreach (XmlNode n in c.ChildNodes)
					if (n.Name == "Clip" && comp is Animation)
					{
						// Clips here carry only a name and a length, 1 second when none is given.
						// Unity's clips also hold their animation curves.
						AnimationClip clip = new AnimationClip { name = Attr((XmlElement)n, "name"), length = float.Parse(Attr((XmlElement)n, "length") ?? "1", CultureInfo.InvariantCulture) };
						((Animation)comp).AddClip(clip, clip.name);
						if (((Animation)comp).clip == null) ((Animation)comp).clip = clip;
					}
			}
			return go;
		}

		static Object ReadAsset(XmlElement root)
		{
			Type type = FindType(Attr(root, "type") ?? root.Name, typeof(Object));
			if (type == null) throw new TypeLoadException("No type " + (Attr(root, "type") ?? root.Name) + " for an asset");
			Object o = (Object)Cloner.Create(type);
			SetFields(o, root, null);
			if (o is ScriptableObject) s_ToWake.Add((ScriptableObject)o);
			return o;
		}

		static string Attr(XmlElement e, string name) { return e.HasAttribute(name) ? e.GetAttribute(name) : null; }

		static void SetFields(object target, XmlElement e, GameObject root)
		{
			foreach (XmlNode node in e.ChildNodes)
			{
				if (node.Name != "Field") continue;
				string name = Attr((XmlElement)node, "name");
				MemberInfo m = FindMember(target.GetType(), name);
				if (m == null)
				{
					Debug.LogWarning("No field or property '" + name + "' in " + target.GetType().Name);
					continue;
				}
				if (m is FieldInfo) ((FieldInfo)m).SetValue(target, Value((XmlElement)node, ((FieldInfo)m).FieldType, root));
				else ((PropertyInfo)m).SetValue(target, Value((XmlElement)node, ((PropertyInfo)m).PropertyType, root), null);
			}
		}

		static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, all);
				if (f != null) return f;
				PropertyInfo p = t.GetProperty(name, all);
				if (p != null && p.GetSetMethod(true) != null) return p;
				if (p != null && (f = t.GetField("<" + name + ">k__BackingField", all)) != null) return f;
			}
			return null;
		}

		static object Value(XmlElement e, Type type, GameObject root)
		{
			string s;
			if ((s = Attr(e, "resource")) != null) return Resources.Load(s, type);
			if ((s = Attr(e, "ref")) != null)
			{
				Transform t = s == "" || s == "." ? root.m_Transform : root.m_Transform.Find(s);
				if (t == null) return null;
				return typeof(Component).IsAssignableFrom(type) ? (object)t.GetComponent(type) : t.m_GameObject;
			}
			if ((s = Attr(e, "value")) != null) return Convert(s, type);
			Type item = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			if (item != null)
			{
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
				foreach (XmlNode n in e.ChildNodes)
					if (n.Name == "Item") list.Add(Value((XmlElement)n, item, root));
				if (!type.IsArray) return list;
				Array a = Array.CreateInstance(item, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			object o = Cloner.Create(type);
			SetFields(o, e, root);
			return o;
		}

		static object Convert(string s, Type type)
		{
			if (type == typeof(string)) return s;
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type.IsPrimitive) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
			string[] parts = s.Split(',');
			object[] v = new object[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
			if (type == typeof(Quaternion) && v.Length == 3) return Quaternion.Euler((float)v[0], (float)v[1], (float)v[2]);
			foreach (ConstructorInfo c in type.GetConstructors())
			{
				ParameterInfo[] ps = c.GetParameters();
				if (ps.Length != v.Length || !Array.TrueForAll(ps, p => p.ParameterType.IsPrimitive)) continue;
				for (int i = 0; i < v.Length; i++)
					v[i] = System.Convert.ChangeType(v[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
				return c.Invoke(v);
			}
			throw new FormatException("'" + s + "' is no " + type.Name);
		}

		// a component or ScriptableObject type by full or simple name, in every loaded assembly
		internal static Type FindType(string name, Type baseType)
		{
			Type found;
			string key = baseType.Name + ":" + name;
			if (s_Types.TryGetValue(key, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				catch (NotSupportedException)
				{
					continue;
				}
				foreach (Type t in types)
				{
					if (t == null || t.IsAbstract || !baseType.IsAssignableFrom(t)) continue;
					if (t.FullName == name) return s_Types[key] = t;
					if (t.Name == name && (found == null || t.Namespace == "UnityEngine")) found = t;
				}
			}
			return s_Types[key] = found;
		}

		// a zip file's entries (stored or deflated) written to a folder under the temp path; null when the file is no zip
		internal static string Unzip(string path)
		{
			// Unity's AssetBundles use its own built format, but here a bundle is a plain zip. It
			// is found by its end-of-central-directory record and extracted afresh into a temp
			// folder named after a hash of its full path, replacing any earlier extraction.
			byte[] b = File.ReadAllBytes(path);
			int end = b.Length - 22;
			while (end >= 0 && BitConverter.ToInt32(b, end) != 0x06054b50) end--;
			if (end < 0) return null;
			string folder = Path.Combine(Path.Combine(Path.GetTempPath(), "UnityEngineBundles"), ((uint)Path.GetFullPath(path).GetHashCode()).ToString("x8"));
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			for (int i = 0, at = BitConverter.ToInt32(b, end + 16); i < BitConverter.ToUInt16(b, end + 10); i++)
			{
				int method = BitConverter.ToUInt16(b, at + 10), size = BitConverter.ToInt32(b, at + 20), nameLength = BitConverter.ToUInt16(b, at + 28), local = BitConverter.ToInt32(b, at + 42);
				string name = Encoding.UTF8.GetString(b, at + 46, nameLength);
				at += 46 + nameLength + BitConverter.ToUInt16(b, at + 30) + BitConverter.ToUInt16(b, at + 32);
				if (name.EndsWith("/")) continue;
				string file = Path.Combine(folder, name);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				Stream data = new MemoryStream(b, local + 30 + BitConverter.ToUInt16(b, local + 26) + BitConverter.ToUInt16(b, local + 28), size);
				using (Stream input = method == 8 ? new DeflateStream(data, CompressionMode.Decompress) : data)
				using (FileStream output = File.Create(file))
					input.CopyTo(output);
			}
			return folder;
		}

		internal static void LoadLevel(string name)
		{
			// Unity loads scenes from the build, but here a level is the "<name>.unity.xml" file
			// under Engine.LevelsPath. Each top-level GameObject element is read as a prefab,
			// cloned into the scene without the "(Clone)" suffix, and the template is destroyed at
			// once.
			foreach (string file in Find(Engine.LevelsPath, name))
			{
				if (Kind(Path.GetFileName(file), name) != ".unity.xml") continue;
				XmlElement scene = Xml(file);
				foreach (XmlNode node in scene.ChildNodes)
				{
					if (node.Name != "GameObject") continue;
					PlayerLoop.s_LoadingAssets++;
					GameObject template;
					try
					{
						template = ReadPrefab((XmlElement)node);
					}
					finally
					{
						PlayerLoop.s_LoadingAssets--;
					}
					Cloner.Instantiate(template, null, null, false);
					PlayerLoop.DestroyNow(template);
				}
			}
		}

		internal static void Forget(Object asset, string folder, bool destroy)
		{
			foreach (KeyValuePair<string, Object> e in new List<KeyValuePair<string, Object>>(s_Cache))
				if (ReferenceEquals(e.Value, asset) || folder != null && e.Key.StartsWith(folder + Path.DirectorySeparatorChar))
				{
					s_Cache.Remove(e.Key);
					if (destroy && e.Value) PlayerLoop.DestroyNow(e.Value);
				}
		}

		internal static void Clear()
		{
			s_Cache.Clear();
			s_ToWake.Clear();
		}
	}
}
