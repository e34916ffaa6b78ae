/*
 * Builds checkbox option strings from a comma-separated line or a list, dropping blank or
 * whitespace-only entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzCheckBoxList : OzList<string>
    {
        /// <summary>
        /// Entries are not trimmed, so "a, ,b" yields "a" and " b".
        /// </summary>
        public OzCheckBoxList(string line)
            : base(line.Split(',').ToList().Where(s => !string.IsNullOrWhiteSpace(s)).ToList()) { }

        public OzCheckBoxList(List<string> list)
            : base(list.Where(s => !string.IsNullOrWhiteSpace(s)).ToList()) { }

        public OzCheckBoxList()
            : base() { }

    }

}
