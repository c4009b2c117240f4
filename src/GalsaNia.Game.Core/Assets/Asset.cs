/*
 * Represents one named item kept in an asset pool. It stores an id, display name, description,
 * file path, hash and a list of tags, and tells its pool through FireAssetChanged whenever the id,
 * display name or description actually changes; path and hash are stored without notification. The
 * virtual hooks for pool membership, saving, backup, file deletion, asset usage and id replacement
 * do nothing here, except that RemovingFromPool drops the pool link, and subclasses extend them.
 * Assets order by display name, and tags can be handled either as one space-separated string or as
 * the live list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets
{
    public class Asset : IComparable
    {

        private String name;

        private String description;

        private String path;

        private List<String> tags;

        private String hash;

        private BaseAssetPool pool;

        public Asset()
        {
            // Path starts as an empty string rather than null; name, description, id and hash stay
            // null until set.
            path = "";
            Global = false;
            tags = new List<string>();
        }

        /// <summary>
        /// Global true Asset is shared. No copies are made by loader.
        /// </summary>
        public bool Global { get; set; }

        public String AssetHash
        {
            get { return hash; }
            set
            {
                hash = value;
            }
        }

        /// <summary>
        /// Setting "a, b  c" trims the text, splits it on commas and spaces and drops empty pieces,
        /// giving the tags a, b and c; reading it back returns "a b c", so commas do not survive a
        /// round trip.
        /// </summary>
        public String Tags
        {
            get
            {
                return getTagsString();
            }
            set
            {
                parseTags(value);
            }
        }

        /// <summary>
        /// Returns the same list that Tags reads and rewrites, so changes made through it show up
        /// in Tags, and a later Tags assignment clears them.
        /// </summary>
        public List<String> TagList
        {
            get { return tags; }
        }

        public String Path
        {
            get
            {
                return path;
            }
            //No need to raise change event, as this is saved by loader only
            set
            {
                path = value;
            }
        }

        public String Description
        {
            get { return description; }
            set {
                // Notification fires only for a real change and only while the asset belongs to a
                // pool; Displayname and Id follow the same rule.
                if (description != value)
                {
                    description = value;
                    if (Pool != null)
                    {
                        Pool.FireAssetChanged(this);
                    }
                }
            }
        }


        public String Displayname
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    if (Pool != null)
                    {
                        Pool.FireAssetChanged(this);
                    }

                }
            }
        }

       public String Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    if (Pool != null)
                    {
                        Pool.FireAssetChanged(this);
                    }
                }
            }
        }

       private String id;
       [Browsable(false)]
       public BaseAssetPool Pool
       {
           get { return pool; }
           set { pool = value; }
       }

       public override String ToString()
       {
           return Displayname;
       }

       public virtual AssetLogic GetLogic()
       {
           return null;
       }

       /// <summary>
       /// Override this to hook into the asset pool addasset process
       /// </summary>
       public virtual void AddedToPool()
       {
       }

       /// <summary>
       /// Drops the pool link, after which edits to Id, Displayname or Description no longer raise
       /// change events; the overrides in LogicAsset and Topic release their logic before calling
       /// this.
       /// </summary>
       public virtual void RemovingFromPool()
       {
           pool = null;
       }


       public virtual void OnSave(AbstractAssetLoader loader)
       {
       }

       public virtual void OnSaveBackup(AbstractAssetLoader loader)
       {
       }

       public virtual void OnDeleteAssetFiles(AbstractAssetLoader loader)
       {
       }

       public virtual bool UsesAsset(Asset a)
       {
           return false;
       }

       public virtual String GetInfotext()
       {
           return Description;
       }

       public int CompareTo(object obj)
       {
           if (obj is Asset)
           {
               Asset a = obj as Asset;
               // Display names are compared with string.CompareTo, which is culture-sensitive.
               return Displayname.CompareTo(a.Displayname);
           }
           // For a non-Asset argument the display name is compared with string.CompareTo(object):
           // a string compares normally, null sorts before the name, and any other type throws
           // ArgumentException.
           return Displayname.CompareTo(obj);

       }

       /// <summary>
       /// Id replacement is delegated to the asset's logic when GetLogic returns one; with the base
       /// GetLogic returning null this does nothing.
       /// </summary>
       public virtual void  ReplaceId(string oldId, string newId)
       {
           AssetLogic logic = GetLogic();
           if (logic!= null)
           {
               logic.ReplaceId(oldId, newId);
           }
       }

       public virtual bool IsDuplicateOf(Asset otherAsset)
       {
           return false;
       }

       private void parseTags( string value ) {

           // Null or empty input just clears the list; whitespace-only input also ends with no
           // tags, because trimming leaves nothing to split.
           if (String.IsNullOrEmpty( value )) {
               tags.Clear();
               return;
           }

           tags.Clear();
           string[] taglist = value.Trim().Split(new char[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
           tags.AddRange(taglist);

       }

       private string getTagsString() {
           if (tags.Count == 0) {
               return "";
           }

           String tagstring = "";
           // Tags are joined with single spaces and the trailing space is trimmed; duplicates are
           // kept as stored.
           foreach (String tag in tags) {
               tagstring += tag + " ";
           }
          return tagstring.Trim();
       }


       /// <summary>
       /// Returns true only when every test tag is in the list, matched case-sensitively: with tags
       /// a and b, {a} gives true and {a, c} gives false. An asset without tags always returns
       /// false, even for an empty test array, while a tagged asset returns true for an empty
       /// array.
       /// </summary>
       public bool HasTags(String[] testTags)
       {
           if (tags.Count == 0)
           {
               return false;
           }

           foreach (string tag in testTags)
           {
               if ( !tags.Contains(tag))
               {
                   return false;
               }
           }

           return true;
       }

    }
}
