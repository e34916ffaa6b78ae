/*
 * Keeps the list of command patterns and tests SQL text against it. The default entries match
 * commands that begin with update, insert or delete. IsMatchAny stops at the first pattern that
 * matches.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [DataContract]
    public class OzSQLCommandPatternManager: OzItemManager<OzSQLCommandPattern>
    {
        public OzSQLCommandPatternManager()
            : base()
        { }

        public override List<OzSQLCommandPattern> CreateDefaultEntries()
        {
            return new List<OzSQLCommandPattern>()
            {
                new OzSQLCommandPattern("^update"),
                new OzSQLCommandPattern("^insert"),
                new OzSQLCommandPattern("^delete")
            };
        }

        /// <summary>
        /// Matching ignores case, so "UPDATE t SET x=1" matches "^update". The ^ anchor means a
        /// command with leading spaces, such as " update t", does not match.
        /// </summary>
        public bool IsMatch(string command, OzSQLCommandPattern pattern)
        {
            return Regex.IsMatch(command, pattern.Pattern, RegexOptions.IgnoreCase);
        }

        public bool IsMatchAny(string command)
        {
            foreach (var item in Select().Query())
            {
                if (IsMatch(command, item))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
