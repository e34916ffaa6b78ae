using Ozeki;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.PBX
{
    /// <summary>
    /// List of call history log entries.
    /// </summary>
    /// <remarks>
    /// This class should not be used directly, instead a normal List &lt;Ozeki.PBX.OzCallHistoryLogEntry&gt; class should be used.
    /// </remarks>
    public class OzCallHistoryLogEntries : OzList<OzCallHistoryLogEntry>
    {
        /// <summary>
        /// Initializes this object to represent an empty collection.
        /// </summary>
        public OzCallHistoryLogEntries()
            : base() { }

        /// <summary>
        /// Initializes this object from the specified collection.
        /// </summary>
        /// <param name="list">The collection whose elements are copied to this object.</param>
        public OzCallHistoryLogEntries(List<OzCallHistoryLogEntry> list)
            : base(list) { }
    }
}
