/*
 * Rewrites path references in Lua script text into asset ids, and resolves such paths to asset
 * logic. A path starts with '@' and walks parameter names separated by '/'. Each name is resolved
 * with ResolveParameter on the current AssetLogic, then looked up through PoolManager to reach the
 * next asset's logic. A path may end in a '.property' suffix. ProcessScript replaces paths with a
 * quoted id or a GetProperty call, ResolvePath returns the logic reached, and GetCleanPath
 * rebuilds the path in the defined parameter case.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GalsaNia.Game.Core.Scripting.Lua
{
    public class LuaScriptUtil
    {

        public const string PATH_REGEX = @"@[\w|/|]*(\.[\w]*)?";


        /// <summary>
        /// Processes a lua script and replaces all path-to-id symbols with the found id
        /// </summary>
        /// <param name="input">the script to process</param>
        /// <param name="caller">the asset logic of the instance the script belongs to</param>
        /// <returns>The processed script</returns>
        public static string ProcessScript(string input, AssetLogic caller)
        {
            Regex r = new Regex(PATH_REGEX);

            MatchCollection matches = r.Matches(input);
            foreach (Match match in matches)
            {
                string path = match.Value;
                // Removing '@' affects only the split. Replace below searches for the full match
                // including '@', so the '@' disappears from the script.
                path = path.Replace("@","");

                AssetLogic currentPartsLogic = caller;
                String id = null;
                
                String[] parts = path.Split('/');
                string propertyName = "";
                for (int i = 0; i < parts.Length; i++)
                {

                    // A match holds at most one '.', so 'door.open' gives part door and property
                    // open. 'door.' gives an empty property, which is treated as none.
                    if (parts[i].Contains("."))
                    {
                        String[] tmp = parts[i].Split('.');
                        parts[i] = tmp[0];
                        propertyName = tmp[1];
                    }

                    // 'this' at any position restarts from the caller and uses its InstanceId as
                    // the id.
                    if (parts[i] == "this")
                    {
                        currentPartsLogic = caller;
                        id = "" + caller.InstanceId;
                        continue;
                    }

                    id = currentPartsLogic.ResolveParameter(parts[i]);

                    Asset asset = PoolManager.Instance.GetAssetById(id);
                    // Any part that names no pooled asset, including the last one, cancels the
                    // replacement and leaves the path text as written.
                    if (asset == null)
                    {                        
                        id = null;
                        break;
                    }

                    currentPartsLogic = asset.GetLogic();                    
                }

                if (id != null)
                {
                    // For '@this/key.count', this selects the caller and key resolves to an id
                    // such as k1, so the text becomes GetProperty('k1', 'count'). Without '.count'
                    // it would become 'k1'.
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        input = Replace(input, match.Value, "'" + id + "'");
                    }
                    else
                    {
                        input = Replace(input, match.Value, "GetProperty('" + id + "', '" + propertyName + "')");
                    }
                }
                
            }

            return input;
        }


        public static string GetPath(string input)
        {
            Regex r = new Regex(PATH_REGEX);
            Match match = r.Match(input);

            // Returns the first path with its '@' and suffix, or an empty string when there is
            // none.
            return match.Value;
        }

        public static AssetLogic ResolvePath(string path, AssetLogic caller)
        {
            Regex r = new Regex(PATH_REGEX);
            if (r.IsMatch(path))
            {
                AssetLogic lastLogic = caller;
                path = path.Replace("@", "");
                path = path.Split('.')[0];
                String[] pathParts = path.Split('/');
                for (int i = 0; i < pathParts.Length; i++)
                {
                    // 'this' is skipped only as the first part, where lastLogic already is the
                    // caller.
                    if (i == 0 && pathParts[i] == "this")
                        continue;
                    // Case is corrected against the current logic's parameters, so '@this/DOOR'
                    // finds a parameter defined as Door.
                    String currentPart = GetCasedParam(pathParts[i], lastLogic);

                    String id = lastLogic.ResolveParameter(currentPart);

                    Asset partAsset = PoolManager.Instance.GetAssetById(id);
                    AssetLogic currentLogic = partAsset == null ? null : partAsset.GetLogic();
                    if (partAsset != null && currentLogic != null)
                    {
                        lastLogic = currentLogic;
                    }
                    else
                    {
                        // A failing last part returns the logic reached so far: '@this/door/open'
                        // gives door's logic when open names no asset with logic. A failure
                        // earlier in the path yields null.
                        if (i + 1 == pathParts.Length)
                        {
                            return lastLogic;
                        }
                        else {
                            return null;
                        }
                       
                    }
                }

                return lastLogic;
            }

            return null;
        }


        public static string GetCleanPath(string path, AssetLogic caller)
        {
            Regex r = new Regex(PATH_REGEX);
            if (r.IsMatch(path))
            {
                String cleanPath = "";
                AssetLogic lastLogic = caller;
                path = path.Replace("@", "");
                path = path.Split('.')[0];
                String[] pathParts = path.Split('/');
                for (int i = 0; i < pathParts.Length; i++)
                {
                    if (i == 0 && pathParts[i] == "this")
                    {
                        cleanPath += pathParts[i];
                        continue;
                    }
                    String currentPart = GetCasedParam(pathParts[i], lastLogic);

                    String id = lastLogic.ResolveParameter(currentPart);

                    Asset partAsset = PoolManager.Instance.GetAssetById(id);
                    
                    AssetLogic currentLogic = partAsset == null ? null : partAsset.GetLogic();
                    // A part is kept only if it names an asset. The walk stops at the first part
                    // without logic, so an asset lacking logic is the last part kept.
                    if (partAsset != null)
                    {
                        if(i != 0)
                            cleanPath += "/";
                        cleanPath += currentPart;
                    }
                    if (currentLogic == null)
                    {                        
                        break;
                    }
                    lastLogic = currentLogic;
                }

                return cleanPath;
            }

            return "";
        }

        /// <summary>
        /// Adjusts the character case of a parameter according to it's defintion
        /// </summary>
        /// <param name="param">the parameter</param>
        /// <param name="logic">the assetlogic of the respective asset</param>
        /// <returns>the cased parameter</returns>
        public static string GetCasedParam(string param, AssetLogic logic)
        {
            // Names are compared lower-cased and the first match is returned; a name with no match
            // comes back unchanged.
            foreach (string logicParam in logic.Parameters.GetKeys())
            {
                if (logicParam.ToLower() == param.ToLower())
                    return logicParam;
            }

            return param;
        }



        /// <summary>
        /// Replace a part of a string
        /// </summary>
        /// <param name="input">the string containing the substring</param>
        /// <param name="oldValue">the old value within the input string</param>
        /// <param name="newValue">the new value which will be placed instead the old one</param>
        /// <returns>new string with the replacement</returns>
        private static string Replace(string input, string oldValue, string newValue)
        {
            // Only the first occurrence changes. ProcessScript relies on this, so each repeated
            // match rewrites the next remaining copy.
            string result = input;
            int pos = result.IndexOf(oldValue);
            if (pos >= 0)
            {
                result = result.Remove(pos, oldValue.Length);
                result = result.Insert(pos, newValue);
            }
            return result;
        }
    }
}
