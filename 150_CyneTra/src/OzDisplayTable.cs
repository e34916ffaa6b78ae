/*
 * Builds a grid of strings keyed by row and column number, cell by cell through Add or from a
 * settings Hashtable through Fill, and renders it as aligned text. Rows sit in a sorted
 * dictionary, so Print emits them in ascending row number whatever the insertion order; each
 * column is as wide as its longest header or cell, plus two spaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace CyneTra
{
    /// <summary>
    /// A text table for logs: named columns, cells set by row and column, printed with aligned
    /// columns.
    /// </summary>
    public class OzDisplayTable
    {
        private readonly List<string> columns = new List<string>();
        private readonly SortedDictionary<int, Dictionary<int, string>> rows = new SortedDictionary<int, Dictionary<int, string>>();

        public void AddColumn(string name)
        {
            columns.Add(name);
        }

        public void Add(int row, int column, string text)
        {
            Dictionary<int, string> cells;
            if (!rows.TryGetValue(row, out cells))
                rows[row] = cells = new Dictionary<int, string>();
            // Null becomes empty so Print can take its Length; a second Add to the same cell
            // overwrites it.
            cells[column] = text ?? "";
            // Pads the header list with empty names so every used column index has a header and
            // Print's width array covers it; adding column 4 to a two-column table appends three
            // names.
            while (columns.Count <= column)
                columns.Add("");
        }

        /// <summary>
        /// One row per setting: name, value and where it was read from (its "_LOCATION" entry).
        /// </summary>
        public void FromHashtable(Hashtable table)
        {
            Fill(table, null, true);
        }

        public void FromHashtableWithoutLoc(Hashtable table)
        {
            Fill(table, null, false);
        }

        /// <summary>
        /// Only the settings whose value differs from the old table (or that are new).
        /// </summary>
        public void FromHashtableDiffWithoutLoc(Hashtable newTable, Hashtable oldTable)
        {
            Fill(newTable, oldTable ?? new Hashtable(), false);
        }

        private void Fill(Hashtable table, Hashtable oldTable, bool location)
        {
            // Each call starts a fresh table, discarding earlier columns and rows.
            columns.Clear();
            rows.Clear();
            AddColumn("Name");
            AddColumn("Value");
            if (location)
                AddColumn("Location");
            List<string> keys = new List<string>();
            foreach (object key in table.Keys)
            {
                string k = key.ToString();
                // Companion entries are not rows of their own; a _LOCATION value appears in the
                // third column instead.
                if (k.EndsWith("_LOCATION") || k.EndsWith("_PROPERTIES"))
                    continue;
                // Skips a key only when the old table holds it and both values give the same
                // string, e.g. new 5000 and old "5000" both give "5000"; a key absent from the old
                // table always stays.
                if (oldTable != null && Equals(Convert.ToString(table[key]), Convert.ToString(oldTable[key])) && oldTable.ContainsKey(key))
                    continue;
                keys.Add(k);
            }
            keys.Sort(StringComparer.OrdinalIgnoreCase);
            int row = 0;
            foreach (string k in keys)
            {
                Add(row, 0, k);
                Add(row, 1, Convert.ToString(table[k]));
                if (location)
                    Add(row, 2, Convert.ToString(table[k + "_LOCATION"]));
                row++;
            }
        }

        /// <summary>
        /// Header line, separator line and one line per row, each ending with CyneTraStrings.Eol.
        /// </summary>
        public void Print(StringBuilder sb)
        {
            int[] widths = new int[columns.Count];
            for (int c = 0; c < columns.Count; c++)
                widths[c] = columns[c].Length;
            foreach (Dictionary<int, string> cells in rows.Values)
                foreach (KeyValuePair<int, string> cell in cells)
                    widths[cell.Key] = Math.Max(widths[cell.Key], cell.Value.Length);

            StringBuilder line = new StringBuilder();
            for (int c = 0; c < columns.Count; c++)
                line.Append(columns[c].PadRight(widths[c] + 2));
            // TrimEnd removes the padding after the last column.
            sb.Append(line.ToString().TrimEnd()).Append(CyneTraStrings.Eol);
            line.Clear();
            for (int c = 0; c < columns.Count; c++)
                line.Append(new string('-', widths[c])).Append("  ");
            sb.Append(line.ToString().TrimEnd()).Append(CyneTraStrings.Eol);
            foreach (Dictionary<int, string> cells in rows.Values)
            {
                line.Clear();
                for (int c = 0; c < columns.Count; c++)
                {
                    string text;
                    cells.TryGetValue(c, out text);
                    line.Append((text ?? "").PadRight(widths[c] + 2));
                }
                sb.Append(line.ToString().TrimEnd()).Append(CyneTraStrings.Eol);
            }
        }
    }
}
