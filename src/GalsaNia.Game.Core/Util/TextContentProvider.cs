/*
 * Keeps a static table of text overrides loaded from a semicolon-separated CSV file and returns
 * them in place of a text asset's own content.
 */
#region using

using System.Collections.Generic;
using System.Linq;

using GalsaNia.Game.Core.Assets;
using LumenWorks.Framework.IO.Csv;
using System.IO;

using Pixelpracht.Geometry2D;

#endregion

namespace GalsaNia.Game.Core.Util
{
    /// <summary>
	///     Provider for content fro loading from csv file
    /// </summary>
    public static class TextContentProvider
    {

        public static void LoadOverrideFile(string filename)
        {
			// Loading replaces any earlier overrides instead of merging with them.
			table.Clear();
			
			TextReader tr = File.OpenText(filename);

            // No header row is expected: column 0 is the asset id and column 1 the text. For a
            // repeated id the first row wins, so rows a;x then a;y leave a mapped to x.
            CsvReader reader = new CsvReader(tr, false, ';');
            while (reader.ReadNextRecord())
            {
                if (!table.ContainsKey(reader[0]))
                {
                    table.Add(reader[0], reader[1]);
                }
            }
            tr.Close();

        }

        static Dictionary<string, string> table = new Dictionary<string, string>();

		public static string GetContent(TextAsset asset) {

			// An id that isn't in the table falls back to the asset's own Content.
			if (table.ContainsKey(asset.Id))
	        {
	            return table[asset.Id];
	        }

			return asset.Content;
		}
    }
}
