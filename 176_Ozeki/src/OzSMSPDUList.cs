using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The PDUs of one SMS, each with the transfer reference the layer below gave it when it was
    /// submitted (empty until then).
    /// </summary>
    public class OzSMSPDUList : Dictionary<OzPDU_SMS, string>
    {
        /// <summary>
        /// The PDUs in the order of their part numbers (the order added where they have none).
        /// </summary>
        public List<OzPDU_SMS> GetSortedPDUList()
        {
            return Keys.OrderBy(p => p.SAR_SequenceNumberOfPart()).ToList();
        }
    }
}
