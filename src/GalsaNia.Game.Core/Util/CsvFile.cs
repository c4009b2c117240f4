/*
 * Collects rows of string cells in memory and writes them as separator-delimited text, one row per
 * line, quoting cells that contain the separator or a double quote.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GalsaNia.Game.Core.Util
{
    class CsvFile
    {
        private class Line : List<string>
        {
            public Line()
            {
            }
        }



        private List<Line> lines;
        private char separator;

        public char Separator
        {
            get { return separator; }
            set { separator = value; }
        }

        public CsvFile()
        {
            lines = new List<Line>();
            // A semicolon is the default separator; cells are escaped only in WriteTo, so a
            // changed Separator also applies to lines added earlier.
            separator = ';';
        }

        public void AddLine(params string[] cells)
        {
            Line line = new Line();
            foreach (string c in cells)
            {
                line.Add(c);
            }
            lines.Add(line);
        }

        public void WriteTo(TextWriter writer)
        {
            foreach (Line line in lines)
            {
                writer.WriteLine(LineToString(line));
            }
        }

        private string LineToString(Line line)
        {
            string result = "";
            for (int i = 0, len = line.Count; i < len; i++)
            {
                result += CellToString(line[i]);
                // The separator goes between cells only, so cells a and b give a;b with no
                // trailing separator.
                if (i != len - 1)
                    result += separator;
            }

            return result;
        }

        private string CellToString(string cell)
        {
            if (String.IsNullOrEmpty(cell))
                return "";

            // Quotes are doubled first, so a"b becomes "a""b" once wrapped; any cell that contains
            // a quote is always wrapped.
            if (cell.IndexOf('"') != -1)
            {
                cell = cell.Replace("\"", "\"\"");
            }

            if (cell.IndexOf(separator) != -1
                || cell.IndexOf('"') != -1)
                return '"' + cell + '"';

            return cell;
        }



    }
}
