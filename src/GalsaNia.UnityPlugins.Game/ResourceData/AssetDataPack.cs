/*
 * Loads every ".data" file that sits directly in the given directory, skipping subfolders, through
 * the base class's LoadBundle.
 */
using UnityEngine;
using System;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public class AssetDataPack : AbstractDataPack
    {
        #region  Methods

        public AssetDataPack (String path)
        {
            // A missing directory leaves the pack with nothing loaded.
            if (Directory.Exists(path))
            {
                var i = new DirectoryInfo (path);
                foreach (var file in i.GetFiles("*.data", SearchOption.TopDirectoryOnly))
                {
                    LoadBundle(file.FullName);
                }
            }
        }

        #endregion
    }
}
