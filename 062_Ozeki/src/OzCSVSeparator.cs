using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Reads the lines of a CSV file: which character separates the fields (found from the header
    /// line) and the fields of a line. A field in double quotes may hold the separator, and "" in
    /// it stands for one quote.
    /// </summary>
    public static class OzCSVSeparator
    {
        private static readonly char[] Separators = { ';', ',', '\t', '|' };

        /// <summary>
        /// The separator found most often outside quotes in the line; ';' when none is there.
        /// </summary>
        public static char FindSeparatorChar(string line)
        {
            var counts = Separators.ToDictionary(x => x, x => 0);
            bool quoted = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                    quoted = !quoted;
                else if (!quoted && counts.ContainsKey(c))
                    counts[c]++;
            }
            var best = counts.OrderByDescending(x => x.Value).First();
            return best.Value > 0 ? best.Key : ';';
        }

        public static string[] SplitCsvLine(string line, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            string text = line ?? "";
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
