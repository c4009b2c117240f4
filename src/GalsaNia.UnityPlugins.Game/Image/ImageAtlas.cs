using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Image
{
	/// <summary>
	/// Wraps an atlas texture and its binary metadata. Sprites are cut out on first request and
	/// cached in the entry array.
	/// </summary>
	public class ImageAtlas
	{
        /// <summary>
        /// TXA format parse exception
        /// </summary>
		public class TXAParseExeption : Exception
		{
			public TXAParseExeption()
			{
			}

			public TXAParseExeption(string message)
				: base(message)
			{
			}
		}

        /// <summary>
        /// Atlas entry not found exception
        /// </summary>
		public class EntryNotFoundException : Exception
		{
			public EntryNotFoundException()
			{
			}

			public EntryNotFoundException(string message)
				: base(message)
			{
			}
		}

        /// <summary>
        /// Atlas entry
        /// </summary>
		public struct Entry
		{
            /// <summary>
            /// Entry name
            /// </summary>
			public string name;

            /// <summary>
            /// Source rect
            /// </summary>
			public Rect sourceRect;

            /// <summary>
            /// Trimmed amount left
            /// </summary>
			public int trimmedLeft;

            /// <summary>
            /// Trimmed amount right
            /// </summary>
			public int trimmedRight;

            /// <summary>
            /// Trimmed amount top
            /// </summary>
			public int trimmedTop;

            /// <summary>
            /// Trimmed amount bottom
            /// </summary>
			public int trimmedBottom;

            /// <summary>
            /// Unpacked data if available
            /// </summary>
			public Texture2D texture;

            /// <summary>
            /// Unpacked color data
            /// </summary>
			public Color[] data;
		}

        /// <summary>
        /// Atlas texture
        /// </summary>
		protected Texture2D _atlas = null;

        /// <summary>
        /// Entry array
        /// </summary>
		protected Entry[] _entries = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="atlas">Atlas texture Texture2D</param>
        /// <param name="metaData">meta data byte array</param>
		public ImageAtlas(Texture2D atlas, byte[] metaData)
		{
			_atlas = atlas;
			// parseMetaData throws TXAParseExeption when the metadata is shorter than 12 bytes or
			// the atlas texture is null.
			MemoryStream input = new MemoryStream(metaData);
			BinaryReader binaryReader = new BinaryReader(input);
			parseMetaData(binaryReader);
			binaryReader.Close();
			input.Close();
		}

        /// <summary>
        /// Unpacks all avilable sprites
        /// </summary>
		public void UnpackAllTextures()
		{
			for (int i = 0; i < _entries.Length; i++)
			{
				if (_entries[i].texture == null)
				{
					// Entry is a struct, so the result must be written back through the array
					// index. Assigning to a foreach copy would be lost.
					_entries[i].texture = unpackTexture(_entries[i]);
				}
			}
		}

        /// <summary>
        /// Number of sprite entries
        /// </summary>
		public int Count
		{
			get
			{
				return _entries.Length;
			}
		}

        /// <summary>
        /// Checks if a sprite is in the atlas
        /// </summary>
        /// <param name="name">Name of the sprite</param>
        /// <returns>True if sprite exists</returns>
		public bool Contains(string name)
		{
			return GetIndex(name) >= 0;
		}

        /// <summary>
        /// Indexer for sprite name
        /// </summary>
        /// <param name="name">Name of sprite</param>
        /// <returns>Sprite index in the atlas</returns>
		public int GetIndex(string name)
		{
			// Returns -1 when no entry matches. With duplicate names, the first match wins.
			return Array.FindIndex(_entries, (Entry entry) => entry.name == name);
		}

        /// <summary>
        /// Indexer for sprite atlas id
        /// </summary>
        /// <param name="index">Atlas id</param>
        /// <returns>Texture containing the sprite</returns>
		public Texture2D GetByIndex(int index)
		{
			if (index < 0 || index >= _entries.Length)
			{
				throw new IndexOutOfRangeException($"Index mussed be between {0} and {_entries.Length - 1}");
			}
			if (_entries[index].texture == null)
			{
				_entries[index].texture = unpackTexture(_entries[index]);
			}
			return _entries[index].texture;
		}

        /// <summary>
        /// Indexer for sprite name
        /// </summary>
        /// <param name="name">Name of sprite</param>
        /// <returns>Texture containing the sprite</returns>
		public Texture2D GetByName(string name)
		{
			// An unknown name gives -1, so GetByIndex throws IndexOutOfRangeException.
			return GetByIndex(GetIndex(name));
		}

        /// <summary>
        /// Indexer for sprite name
        /// </summary>
        /// <param name="name">Name of sprite</param>
        /// <returns>Source rectangle in the atlas texture</returns>
		public Rect GetSourceRect(string name)
		{
			// An unknown name gives -1, which throws IndexOutOfRangeException.
			return GetSourceRect(GetIndex(name));
		}

        /// <summary>
        /// Indexer for atlas sprite id
        /// </summary>
        /// <param name="index">Atlas sprite id</param>
        /// <returns>Source rectangle in the atlas texture</returns>
		public Rect GetSourceRect(int index)
		{
			if (index < 0 || index >= _entries.Length)
			{
				throw new IndexOutOfRangeException($"Index mussed be between {0} and {_entries.Length - 1}");
			}
			return _entries[index].sourceRect;
		}

        /// <summary>
        /// Gets a sprite entry by its name
        /// </summary>
        /// <param name="name">Name of sprite</param>
        /// <returns>Entry struct containing atlas sprite </returns>
		public Entry GetEntry(string name)
		{
			int index = GetIndex(name);
			if (index >= 0)
			{
				return _entries[index];
			}
			// An unknown name returns a default Entry with a null name and a zero rect instead of
			// throwing.
			return default(Entry);
		}

        /// <summary>
        /// Gets multiple sprites by array of name
        /// </summary>
        /// <param name="names">Array of atlas names</param>
        /// <returns>Entry struct containing atlas sprites</returns>
		public Entry[] GetEntries(params string[] names)
		{
			List<Entry> list = new List<Entry>();
			string[] array = names;
			foreach (string name in array)
			{
				if (Contains(name))
				{
					// Duplicate names yield duplicate entries. An empty names array returns an
					// empty array.
					list.Add(Array.Find(_entries, (Entry entry) => entry.name == name));
					continue;
				}
				// The first missing name throws, and matches collected so far are discarded.
				throw new EntryNotFoundException($"The {GetType().Name} has no entry with the name: {name}");
			}
			return list.ToArray();
		}

        /// <summary>
        /// Parses an atlas meta data byte array
        /// </summary>
        /// <param name="data">BinaryReader of a byte array</param>
        /// <exception cref="TXAParseExeption">Parse error</exception>
		private void parseMetaData(BinaryReader data)
		{
			// Layout in order: width and height (int32), entry count, count rects as x/y/w/h,
			// count zero-terminated names, count trim quads. The 12-byte minimum covers the three
			// header ints.
			if (data == null || !data.BaseStream.CanRead || data.BaseStream.Length < 12)
			{
				throw new TXAParseExeption("Metadata missing or currupt!");
			}
			int num = data.ReadInt32();
			int num2 = data.ReadInt32();
			if (_atlas == null)
			{
				throw new TXAParseExeption("Altlas texture missing!");
			}
			float num3 = 1f;
			float num4 = 1f;
			// When the texture size differs from the declared size, rects and trims are scaled.
			// For example, declared 2048 with an actual 1024 gives 0.5, so a rect x of 100 becomes
			// 50.
			if (_atlas.width != num || _atlas.height != num2)
			{
				Debug.LogWarning(string.Format($"Dimension miss match! Expected {num}x{num2} found {_atlas.width}x{_atlas.height}"));
				num3 = (float)_atlas.width * 1f / (float)num;
				num4 = (float)_atlas.height * 1f / (float)num2;
			}
			int num5 = data.ReadInt32();
			_entries = new Entry[num5];
			for (int i = 0; i < num5; i++)
			{
				int num6 = data.ReadInt32();
				int num7 = data.ReadInt32();
				int num8 = data.ReadInt32();
				int num9 = data.ReadInt32();
				_entries[i].sourceRect = new Rect(num3 * (float)num6, num4 * (float)num7, num3 * (float)num8, num4 * (float)num9);
			}
			for (int j = 0; j < num5; j++)
			{
				string text = "";
				char c;
				// Names end at a '\0' char. Running past the stream end throws
				// EndOfStreamException.
				while ((c = data.ReadChar()) != 0)
				{
					text += c;
				}
				_entries[j].name = text;
			}
			for (int k = 0; k < num5; k++)
			{
				// The stream order is left, top, right, bottom, which differs from the field
				// order. Reordering these reads would swap the margins.
				_entries[k].trimmedLeft = Mathf.RoundToInt((float)data.ReadInt32() * num3);
				_entries[k].trimmedTop = Mathf.RoundToInt((float)data.ReadInt32() * num4);
				_entries[k].trimmedRight = Mathf.RoundToInt((float)data.ReadInt32() * num3);
				_entries[k].trimmedBottom = Mathf.RoundToInt((float)data.ReadInt32() * num4);
			}
		}

        /// <summary>
        /// Gets an empty texture with the atlas texture settings
        /// </summary>
        /// <param name="width">Texture width</param>
        /// <param name="height">Texture height</param>
        /// <returns></returns>
		public Texture2D GetBaseImage(int width, int height)
		{
			// Mipmaps are created only when the atlas itself has more than one level.
			Texture2D texture2D = new Texture2D(width, height, _atlas.format, _atlas.mipmapCount > 1);
			texture2D.wrapMode = _atlas.wrapMode;
			texture2D.filterMode = _atlas.filterMode;
			texture2D.anisoLevel = _atlas.anisoLevel;
			return texture2D;
		}

        /// <summary>
        /// Gets unpacked sprite image data
        /// </summary>
        /// <param name="entry">ImageAtlas.Entry instance</param>
        /// <returns>Array of colors of a unpacked sprite</returns>
		protected Color[] getData(Entry entry)
		{
			if (entry.data == null)
			{
				// Rects use a top-left origin, while GetPixels counts from the bottom. For
				// example, atlas height 1024 and a rect at y 100 with height 50 give yMax 150, so
				// the read starts at 874.
				int num = _atlas.height - (int)entry.sourceRect.yMax;
				entry.data = _atlas.GetPixels((int)entry.sourceRect.x, num, (int)entry.sourceRect.width, (int)entry.sourceRect.height);
			}
			return entry.data;
		}

        /// <summary>
        /// Unpacks a texture from an atlas
        /// </summary>
        /// <param name="entry">ImageAtlas.Entry instance</param>
        /// <returns>A sprite texture</returns>
		protected Texture2D unpackTexture(Entry entry)
		{
			// Restores the trimmed margins. For example, a 30 wide rect with trims of 2 left and 3
			// right gives a width of 35.
			int width = (int)(entry.sourceRect.width + (float)entry.trimmedLeft + (float)entry.trimmedRight);
			int height = (int)(entry.sourceRect.height + (float)entry.trimmedTop + (float)entry.trimmedBottom);
			Debug.Log(string.Concat("Unpacking Texture: ", entry.name, " w:", width, " h:", height));
			Texture2D texture2D = GetBaseImage(width, height);
			// Converts the top trim to a bottom-left origin. For example, an image height of 50,
			// rect height of 40 and top trim of 4 give y = 6.
			int num = texture2D.height - (int)entry.sourceRect.height - entry.trimmedTop;
			texture2D.SetPixels(entry.trimmedLeft, num, (int)entry.sourceRect.width, (int)entry.sourceRect.height, getData(entry));
			// Without Apply, the pixels set above are not uploaded and the texture renders
			// unchanged.
			texture2D.Apply();
			return texture2D;
		}

        /// <summary>
        /// Gets the atlas texture
        /// </summary>
		public Texture Atlas
		{
			get
			{
				return _atlas;
			}
		}
	}
}
