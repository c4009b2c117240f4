/*
 * Runs as a coroutine started from Init and calls SetInitialized only when it ends, whether or not
 * any file was copied. In the editor it only yields one frame. Otherwise it loads the manifest
 * with WWW and keeps File entries ending in .txt, .xml or .csv. It maps each entry through
 * OBBManager to a package path and a storage path, then copies the files one at a time, waiting
 * for each copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;

using System.IO;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    /// <summary>
    /// This handler plugin copies the text resources listed
    /// in the package manifest to the storage location,
    /// skipping files that already exist there.
    /// </summary>
    [RequireApplicationComponent(typeof(OBBManager))]
    class AndroidResourcePreparer : AbstractApplicationComponent
    {
        public AndroidResourcePreparer(AbstractGameApplication application) : base(application)
        {
        }

        public override void Init()
        {       
            // base.Init is not called here; SetInitialized at the end of CopyTextFilesAsync marks
            // completion instead.
            Application.RunAsync(CopyTextFilesAsync());
        }

        private IEnumerator CopyTextFilesAsync()
        {
            if(!UnityEngine.Application.isEditor)
            {       
                string manifestFilePath = PathUtil.CombinePath(Application.GetPackedDataPath(true),"manifest.xml");

                Debug.Log("start loading manifest file from " + manifestFilePath);

                WWW manifestWWW = new WWW(manifestFilePath);
                yield return manifestWWW;

                Debug.Log("finished loading manifest file");

                List<string> filePathsToCopy = GetFilePathsToCopy(new StringReader(manifestWWW.text));

                Debug.Log("got "+filePathsToCopy.Count+" file paths to copy");

                manifestWWW.Dispose();

                for(int i = 0; i< filePathsToCopy.Count; ++i)
                {
                    string filePath = filePathsToCopy[i];

                    string assetBundlePath = Application.OBBManager.ManifestPathToPackagePath(filePath);
                    string storagePath = Application.OBBManager.ManifestPathToStoragePath(filePath);

                    // Existing storage files are never overwritten. When a file is skipped, every
                    // 20th index (0, 20, 40, ...) yields a frame so that long runs of skips don't
                    // hold up other tasks.
                    if(!File.Exists(storagePath))
                        yield return Application.RunAsync(CopyTextFileAsync(assetBundlePath, storagePath));
                    else if(i % 20 == 0)
                        yield return null; // give other tasks a short chance to work
                }

                Debug.Log("all files copied");
            }
            else 
                yield return null; // give other tasks a short chance to work
            
            SetInitialized();
        }
        private IEnumerator CopyTextFileAsync(string copyFrom, string copyTo)
        {
            WWW copyFromWWW = new WWW(copyFrom);
            yield return copyFromWWW;

            // On a load error the failure is only logged, nothing is written, and the loop goes on
            // to the next file.
            if(!string.IsNullOrEmpty(copyFromWWW.error))
            {
                Debug.LogError("failed to load " + copyFrom + ": " + copyFromWWW.error);
                copyFromWWW.Dispose();
                yield break;
            }

            string directoryName = Path.GetDirectoryName(copyTo);
            // Missing parent directories are created before the write.
            if(!Directory.Exists(directoryName)) 
                Directory.CreateDirectory(directoryName);

            File.WriteAllBytes(copyTo, copyFromWWW.bytes);
        }

        private List<string> GetFilePathsToCopy(TextReader fileContent)
        {        
            XmlDocument xDoc = new XmlDocument();
            // The first character is consumed and not passed to the XML parser.
            fileContent.Read();
            xDoc.Load(fileContent);
            XmlElement rootElement = xDoc.DocumentElement;

            List<string> paths = new List<string>();

            // Iterates the root's direct children; a non-element child such as a comment would
            // make the XmlElement cast throw.
            foreach(XmlElement child in rootElement)
            {
                if(child.Name != "File")
                    continue;

                string filePath = child.InnerText;

                // The extension match is case-sensitive, so ".TXT" is not copied.
                if(filePath.EndsWith(".txt")||filePath.EndsWith(".xml")||filePath.EndsWith(".csv"))
                    paths.Add(filePath);
            }

            return paths;        
        }

    }
}
