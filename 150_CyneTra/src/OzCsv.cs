namespace CyneTra
{
    /// <summary>
    /// CSV helpers.
    /// </summary>
    public static class OzCsv
    {
        private static readonly char[] Separators = { ',', ';', '\t', '|' };

        /// <summary>
        /// The separator of a CSV header line: the most frequent of , ; tab |, or ',' when there
        /// is none (also for a null line).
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
    }
}
