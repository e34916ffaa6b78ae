using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Reads the lines of a CSV file: finds the separator of its header line and splits lines on
    /// it, keeping a separator that stands inside double quotes.
    /// </summary>
    public static class OzCSVSeparator
    {
        private static readonly char[] Separators = { ',', ';', '\t', '|' };

        /// <summary>
        /// The most frequent of , ; tab | in the header line; ',' when there is none.
        /// </summary>
        public static char FindSeparatorChar(string headerLine)
        {
            char best = ',';
            int bestCount = 0;
            if (headerLine == null)
                return best;
            foreach (char sep in Separators)
            {
                int count = 0;
                foreach (char c in headerLine)
                    if (c == sep)
                        count++;
                if (count > bestCount)
                {
                    best = sep;
                    bestCount = count;
                }
            }
            return best;
        }

        /// <summary>
        /// The fields of a line. A field in double quotes may hold the separator, and "" in it
        /// stands for one quote.
        /// </summary>
        public static string[] SplitCsvLine(string line, char separator)
        {
            var fields = new List<string>();
            if (line == null)
                return fields.ToArray();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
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
