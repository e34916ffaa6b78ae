/*
 * Keeps a map from label to integer value and reduces it in one pass to the smallest and largest
 * values with their labels, the total, and an integer average. An empty map yields zeros and empty
 * labels.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class OzDRV_DataSource
    {
        public Dictionary<string, int> Data;

        public OzDRV_DataSource()
        {
            Data = new Dictionary<string, int>();
        }

        public void GetStats(out string minlabel, out int min, out string maxlabel, out int max, out int sum, out int avg )
        {
            // The sentinels start at the int extremes so that the first entry always replaces
            // them. Because the comparisons are strict, on ties the label of the earliest entry in
            // enumeration order is kept.
            min = int.MaxValue;
            minlabel = "";
            max = int.MinValue;
            maxlabel = "";
            sum = 0;
            avg = 0;

            foreach (KeyValuePair<string, int> entry in Data)
            {
                if( entry.Value < min)
                {
                    min = entry.Value;
                    minlabel = entry.Key;
                }

                if (entry.Value > max)
                {
                    max = entry.Value;
                    maxlabel = entry.Key;
                }

                sum += entry.Value;
            }
            if (min == int.MaxValue)
            {
                min = 0;
            }
            if (max == int.MinValue)
            {
                max = 0;
            }
            if (Data.Count == 0)
            {
                avg = 0;
            }
            else
            {
                // Integer division truncates toward zero: for values 3 and 4, sum is 7 and avg is
                // 3.
                avg = sum / Data.Count;
            }
        }

    }
}
