/*
 * Asset loader that reads text and XML assets from files under a base directory, finding each as
 * category, then id plus extension, through PathUtil.CombinePath, with "xml" as the default
 * extension. Missing files give null rather than errors, and GetAssets collects every parsable
 * *.xml file in a category folder. Saving, backing up or deleting XmlDocument assets throws
 * NotImplementedException; only CreateTextAsset writes.
 */
using System.Xml;
using GalsaNia.Game.Core;
using System.IO;
using GalsaNia.UnityPlugins.Game.Util;
using System;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game
{
	public class UnityFileAssetLoader : AbstractAssetLoader
	{
		string _basePath;
		
		public UnityFileAssetLoader(string basePath) 
		{
			_basePath = basePath;
		}
		
		public override string GetFilePath() {
			return _basePath;
		}

		public override TextWriter CreateTextAsset(string category, string id, string extension = "xml")
		{
			string file = PathUtil.CombinePath( _basePath, category, id + "." + extension );

			// File.CreateText creates or overwrites the file; the caller owns the writer and must
			// dispose it.
			StreamWriter writer = File.CreateText( file );

			return writer;
		}

		public override TextReader GetTextAsset( string category, string id, string extension = "xml" )
		{
			string file = PathUtil.CombinePath( _basePath, category, id + "." + extension );

			// The returned reader stays open for the caller to close.
			if (File.Exists( file ))
				return File.OpenText( file );

			return null;
		}
		
		internal bool HasAssetStream(string category, string id, string @extension = "xml")
		{
			return File.Exists(GetAssetFilename(category, id, extension));
		}
		
		internal string GetAssetFilename(string category, string id, string @extension = "xml")
		{
			string file = PathUtil.CombinePath( _basePath, category, id + "." + extension );
			return file;
		}
		
		public override XmlDocument GetAsset(string category, string id, string extension = "xml", XmlDocument doc = null)
		{
			string file = PathUtil.CombinePath( _basePath, category, id + "." + extension );

			if(File.Exists(file))
			{
				return OpenXml(file, doc);
			} else {
				return null;
			}
		}
		
		public override List<XmlDocument> GetAssets( string category )
		{
			// A missing category folder gives an empty list, and files that fail to parse are
			// skipped.
			List<XmlDocument> result = new List<XmlDocument>();
			string path = PathUtil.CombinePath(_basePath, category);
			
			
			// check path
			if (Directory.Exists(path))
			{
				DirectoryInfo info = new DirectoryInfo(path);
				// enum all files
				foreach (FileInfo file in info.GetFiles("*.xml"))
				{
					XmlDocument doc = OpenXml(file.FullName);
					
					if (doc != null)
						result.Add(doc);
				}
			}
			
			return result;
		}
		
		
		
		private XmlDocument OpenXml(string filename, XmlDocument doc = null)
		{
			if (doc == null)
				doc = new XmlDocument();
			// A null resolver stops XmlDocument from fetching external resources such as DTDs
			// during Load.
			doc.XmlResolver = null;

			using (StreamReader reader = File.OpenText(filename))
			{
				try
				{
					// Any load exception is swallowed and reported as a null result, which
					// GetAsset passes on and GetAssets filters out.
					doc.Load(reader);
				}
				catch (Exception)
				{
					doc = null;
				}
				reader.Close();
			}
			
			return doc;
		}
		
		public override void SaveAsset( XmlDocument doc, string category, string id, string extension = "xml" )
		{
			throw new NotImplementedException ("SaveAssets is not allowed in Unity Engine!");
		}
		
		public override void SaveBackupAsset( XmlDocument doc, string category, string id )
		{
			throw new NotImplementedException ("SaveBackupAsset is not allowed in Unity Engine!");
		}

		public override void DeleteAsset(string category, string id, string extension = "xml")
		{
			throw new NotImplementedException ("DeleteAsset is not allowed in Unity Engine!");
		}


	}
}
