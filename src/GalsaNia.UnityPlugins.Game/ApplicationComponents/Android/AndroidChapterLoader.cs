/*
 * Loads Android asset bundles as a coroutine by walking the files that GetFilesInDirectory returns
 * for a directory, loading each through Unity's cache and adding every non-null bundle to the
 * target list. numFiles, cachedFiles and IsInstalling expose progress while the loop runs and are
 * reset when it finishes.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{

    [RequireApplicationComponent(typeof(AndroidResourcePreparer))]
    [RequireApplicationComponent(typeof(AndroidFileSystem))]
    class AndroidChapterLoader : TabletsChapterLoader
    {
        public AndroidChapterLoader( AbstractGameApplication application ) : base( application )
        {
        }

        protected override IEnumerator LoadBundles( string path, List<AssetBundle> target )
        {
            if( Application.FileSystem.DirectoryExists( path ) )
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                IEnumerable<string> paths = Application.FileSystem.GetFilesInDirectory( path, "data", true );
                numFiles = paths.Count();
                cachedFiles = 0;

                IsInstalling = true;
                foreach( string p in paths )
                {
                    // Checked before every file, so loading can end partway with only some bundles
                    // in the target list.
                    if( !Application.ResourceManager.CanLoad() )
                    {
                        // stop loading when we cannot load anymore
                        yield break;
                    }
                    
                    // The stopwatch measures work done in the current frame; once it passes
                    // FrameLoadDuration the coroutine yields one frame and restarts timing.
                    if( watch.ElapsedMilliseconds > Application.FrameLoadDuration )
                    {
                        watch.Reset();
                        yield return null;
                        watch.Start();
                    }

                    // The build number is the cache version, so a cached copy is reused only while
                    // the build number stays the same.
                    WWW www = WWW.LoadFromCacheOrDownload( p, Assembly.GetExecutingAssembly().GetName().Version.Build);
                    yield return www;
                    AssetBundle bundle = www.assetBundle;
                    if( bundle != null )
                    {
                        // Each bundle is named after its file path; a failed load adds nothing but
                        // still counts as cached.
                        bundle.name = p;
                        target.Add( bundle );
                    }
                    www.Dispose();
                    ++cachedFiles;
                    UnityEngine.Debug.Log( "cached files: " + cachedFiles );
                }

                IsInstalling = false;
                numFiles = 0;
                cachedFiles = 0;
            }
        }
    }
}
