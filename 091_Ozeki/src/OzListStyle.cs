/*
 * Holds vertical and horizontal string lists, both created empty so callers can add to them
 * without null checks.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzListStyle
    {
        public List<string> Vertical { get; set; }
        public List<string> Horizontal { get; set; }

        public OzListStyle()
        {
            Vertical = new List<string>();
            Horizontal = new List<string>();
        }
    }
}
