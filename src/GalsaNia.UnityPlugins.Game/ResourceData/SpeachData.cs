/*
 * Loads speech audio by reading every *.data bundle file in a directory and then a "leafIds" table
 * from the bundle. The table maps spoken-text ids to audio resource names. Clips can then be
 * fetched by text id, either directly or as asynchronous requests. If the directory does not
 * exist, nothing is loaded and leafIds stays null, so the lookups by text return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalsaNia.Game.Core.Assets;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using Object = UnityEngine.Object;
using TextAsset = UnityEngine.TextAsset;

//! \file SpeachData.cs

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
  public class SpeachData : AbstractAssetBundlePack
  {
    private Dictionary<string, string> leafIds;

    private List<string> leafs;

    private System.Random random = new System.Random();

    public SpeachData(string path)
    {
      Debug.Log("Load Speech from: " + path);


      if (Directory.Exists(path))
      {
        var dir = new DirectoryInfo(path);
        var fileInfo = dir.GetFiles("*.data");

        foreach (FileInfo bundleFile in fileInfo)
        {
          this.LoadBundle(bundleFile.FullName);
          Debug.Log("loaded bundle: " + bundleFile.FullName);
        }

        this.LoadLeafIds();
        Debug.Log("speech loaded!");
      }
      else
      {
        Debug.Log("speech load failed!");
      }
    }

    protected void LoadLeafIds()
    {
      leafIds = new Dictionary<string, string>();
      leafs = new List<string>();
      TextAsset textAsset = this.Bundle.GetResource<TextAsset>("leafIds");
      

      if (textAsset != null)
      {
        // The table is read as semicolon-separated rows with no header.
        var csv = new CsvReader(new StreamReader(new MemoryStream(textAsset.bytes)), false, ';');
        foreach (string[] row in csv)
        {
          // Only two-column rows enter the map, and a repeated first column throws from
          // Dictionary.Add. Any row with two or more columns adds its second value to leafs, and
          // single-column rows are skipped.
          if (row.Length == 2)
          {
            leafIds.Add(row[0], row[1]);
          }

          if (row.Length > 1)
          {
            leafs.Add(row[1]);
          }
        }
      }
      Debug.Log("loaded " + leafIds.Count + " leafIds");
    }

    /// <summary>
    /// Returns null when nothing was loaded, when there is no bundle, or when the text id is
    /// unknown.
    /// </summary>
    public AudioClip GetSpeach(SpokenTextAsset text)
    {
      if (leafIds == null)
      {
        return null;
      }

      string soundLeafId;

      if (this.Bundle != null && leafIds.TryGetValue(text.Id, out soundLeafId))
      {
        return this.Bundle.GetResource<AudioClip>(soundLeafId);
      }

      return null;
    }

    public string GetLeafId(SpokenTextAsset text)
    {
      if (leafIds == null)
      {
        return null;
      }
      string soundLeafId;
      if (this.Bundle != null && leafIds.TryGetValue(text.Id, out soundLeafId))
      {
        return soundLeafId;
      }
      return null;
    }

    /// <summary>
    /// Works like GetSpeach but returns an asynchronous request instead of the clip.
    /// </summary>
    public AssetBundleRequest GetSpeech(SpokenTextAsset text)
    {
      if (leafIds == null)
      {
        return null;
      }
      string soundLeafId;

      if (this.Bundle != null && leafIds.TryGetValue(text.Id, out soundLeafId))
      {
        return this.Bundle.GetResourceAsync<AudioClip>(soundLeafId);
      }
      return null;
    }

    public AssetBundleRequest GetSpeech(string leafId)
    {
      // Unlike the overload that takes a text, this makes no checks, so Bundle must be set.
      return Bundle.GetResourceAsync<AudioClip>(leafId);
    }

    public AudioClip GetMovieAudio(string id)
    {
      if (this.Bundle != null)
      {
        return Bundle.GetResource<AudioClip>(id);
      }
      return null;
    }
  }
}
