/*
 * Holds the string rows returned by one query and reads them back one row at a time. Each row is
 * returned as a line of comma-separated, double-quoted values. A cursor that starts at -1 is moved
 * forward before every read. Equality ignores case, spaces and semicolons in the query text.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzSQLQueryResult 
    {
        #region Fields

        public string From;
        public string Query;
        public string[][] Results;

        #endregion //Fields

        private static readonly object _sync = new object();

        private int _currentIndex;

        public OzSQLQueryResult()
        {
            _currentIndex = -1;
        }
        public string SelectNext()
        {
            // _sync is static, so SelectNext calls on different instances also wait for each
            // other.
            lock (_sync)
            {
                if (Results == null)
                {
                    return "No data!";
                }

                var len = Results.Length;

                // The cursor is moved before the bounds check. With one row [["1","a"]], the first
                // call returns "1","a" (each value in double quotes) and every later call returns
                // "No more data!".
                if (len <= ++_currentIndex)
                {
                    return "No more data!";
                }

                var array = Results[_currentIndex];
                var sb = new StringBuilder();

                for (int i = 0; i < array.Length; i++)
                {
                    var element = array[i];

                    if (i > 0  && i < array.Length)
                    {
                        sb.Append(",");
                    }

                    sb.Append("\"").Append(element).Append("\"");
                }

                return sb.ToString();
            }
        }
        
        public override bool Equals(object obj)
        {
            var other = obj as OzSQLQueryResult;

            if (other == null)
                return false;

            // For example, "SELECT * FROM t;" and "select*from t" count as the same query when
            // From is equal.
            return
                From == other.From && 
                Query.ToLowerInvariant().Replace(" ", "").Replace(";", "") ==
                other.Query.ToLowerInvariant().Replace(" ", "").Replace(";", "");
        }
    }
} // Ozeki
