/*
 * String extensions that break text at spaces into two parts, a given number of parts, or
 * newline-separated lines.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    internal static class StringUtil
    {
        public static string[] SplitHalf(this string str)
        {
            var strings = new string[2];

            // Scans forward from the midpoint for the first space: "ab cd ef" (length 8) starts at
            // index 4 and splits at 5, giving "ab cd" and "ef". If no space follows the midpoint,
            // the second part is empty.
            var split_i = str.Length/2;
            while (split_i < str.Length)
            {
                if (str[split_i] == ' ')
                    break;
                split_i++;
            }

            strings[0] = str.Substring(0, split_i);
            strings[1] = split_i < str.Length ? str.Substring(split_i + 1) : "";

            return strings;
        }

        /**Be aware, this function does not "create snippets of the exact length you want", but instead it creates <times> snippets of similar length
         */
        public static string[] SplitXWays(this string str, int times)
        {
            var strings = new string[times];

            var cur_string_i = 0;
            var last_split_i = 0;

            // After each split the scan jumps Length/times characters ahead: "aa bb cc" with times
            // 2 splits at index 5 into "aa bb" and "cc". Slots never reached stay null.
            for (int i = str.Length/times; i < str.Length; i++)
            {
                if (str[i] == ' ')
                {
                    strings[cur_string_i++] = str.Substring(last_split_i, i - last_split_i);
                    last_split_i = i + 1;
                    i += str.Length/times;
                }
            }

            strings[cur_string_i] = str.Substring(last_split_i);

            return strings;
        }


        public static string InsertNewlines(this string str, int maxCharacters,bool equal=true)
        {
            if (equal)
                maxCharacters = str.Length/(Convert.ToInt32(Math.Round((float) str.Length/maxCharacters))+1);
            string work = str;
            string retval = "";
            while (work.Length > maxCharacters)
            {
                // Breaks at the first space at or after the width, so a line can be longer than
                // maxCharacters; with no such space the rest becomes one line.
                int newSplit = work.IndexOf(' ', maxCharacters);
                if (newSplit < 0) newSplit = work.Length;
                retval += work.Substring(0, newSplit).Trim() + "\n";
                work = work.Remove(0, newSplit);
            }

            return retval + work.Trim();
        }
    }
}
