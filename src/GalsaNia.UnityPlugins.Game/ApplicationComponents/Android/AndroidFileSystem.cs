using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    /// <summary>
    /// File access that also looks into the expansion packages, given as "jar:file://[obb]!/[entry]" urls.
    /// </summary>
    class AndroidFileSystem : FileSystem
    {
        private const string JAR_PREFIX = "jar:file://";
        private const string JAR_SEPARATOR = "!/";

        public AndroidFileSystem( AbstractGameApplication application ) : base( application )
        {
        }

        public override bool FileExists( string path )
        {
            if( !path.StartsWith( JAR_PREFIX ) )
                return base.FileExists( path );

            string archive, entry;
            SplitJarPath( path, out archive, out entry );
            // Entry names are compared exactly and case-sensitively, so the entry must be written
            // with forward slashes and full casing, e.g. "assets/data/a.xml".
            return FindEntries( archive, entryName => entryName == entry ).Count > 0;
        }

        public override bool DirectoryExists( string path )
        {
            if( !path.StartsWith( JAR_PREFIX ) )
                return base.DirectoryExists( path );

            string archive, entry;
            SplitJarPath( path, out archive, out entry );
            // The trailing slash makes "assets/data" match "assets/data/x.xml" but not
            // "assets/database/x.xml". A trailing slash already on the input is trimmed first so
            // that it is not doubled.
            string directory = entry.TrimEnd( '/' ) + "/";
            return FindEntries( archive, entryName => entryName.StartsWith( directory ) ).Count > 0;
        }

        public override IEnumerable<string> GetFilesInDirectory( string path, string extension, bool recursive )
        {
            if( !path.StartsWith( JAR_PREFIX ) )
                return base.GetFilesInDirectory( path, extension, recursive );

            string archive, entry;
            SplitJarPath( path, out archive, out entry );
            string directory = entry.TrimEnd( '/' ) + "/";
            List<string> entries = FindEntries( archive, entryName =>
                entryName.StartsWith( directory )
                && entryName.EndsWith( "." + extension )
                && ( recursive || entryName.IndexOf( '/', directory.Length ) < 0 ) );

            return entries.ConvertAll( entryName => JAR_PREFIX + archive + JAR_SEPARATOR + entryName );
        }

        private static void SplitJarPath( string path, out string archive, out string entry )
        {
            string location = path.Substring( JAR_PREFIX.Length );
            int separator = location.IndexOf( JAR_SEPARATOR );
            // A url without "!/" names only the archive, and the entry becomes empty.
            if( separator < 0 )
            {
                archive = location;
                entry = "";
                return;
            }
            archive = location.Substring( 0, separator );
            // Backslashes in the entry are turned into forward slashes, so they match zip entry
            // names.
            entry = location.Substring( separator + JAR_SEPARATOR.Length ).Replace( '\\', '/' );
        }

        private static List<string> FindEntries( string archive, Predicate<string> match )
        {
            List<string> result = new List<string>();
            // an unpacked package: a folder holding the content of its "assets" entry
            if( Directory.Exists( archive ) )
            {
                foreach( string file in Directory.GetFiles( archive, "*", SearchOption.AllDirectories ) )
                {
                    // Folder files get the same names that zip entries would have, e.g. archive
                    // "/x/obb" with file "/x/obb/data/a.xml" gives "assets/data/a.xml".
                    string entryName = "assets/" + file.Substring( archive.Length ).TrimStart( '/' ).Replace( '\\', '/' );
                    if( match( entryName ) )
                        result.Add( entryName );
                }
                return result;
            }
            // A missing archive gives an empty list, so the exists checks answer false and the
            // listing comes back empty instead of throwing.
            if( !File.Exists( archive ) )
                return result;

            // The archive is opened and disposed on every call. Nothing is cached between queries.
            using( ZipArchive zip = new ZipArchive( File.OpenRead( archive ) ) )
            {
                foreach( ZipArchiveEntry zipEntry in zip.Entries )
                {
                    if( match( zipEntry.FullName ) )
                        result.Add( zipEntry.FullName );
                }
            }
            return result;
        }
    }
}
