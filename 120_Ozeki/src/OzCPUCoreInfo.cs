/*
 * Holds one CPU core's name, usage figure and interrupts-per-second reading, and formats the name
 * and usage as text.
 */
using System;
using System.Linq;
using System.Text;
namespace Ozeki
{
    public class OzCPUCoreInfo
    {
        public string Name { get; private set; }
        public ulong Usage { get; private set; }
        public uint InterruptsPersec { get; private set; }
        public OzCPUCoreInfo(string name, ulong usage, uint interrupt)
        {
            // Underscores are removed, so a name "_1" is stored as "1".
            Name = name.Replace("_", string.Empty);
            Usage = usage;
            InterruptsPersec = interrupt;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // InterruptsPersec is left out: name "1" with usage 37 gives "Core1 37%".
            sb.Append("Core").Append(Name).Append(" ").Append(Usage).Append("%");
            return sb.ToString();
        }
    }
}
