using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// What a business procedure works on: the data its tasks store under names for the tasks
    /// after them (e.g. "CustomerID", "Order").
    /// </summary>
    [DataContract(Name = "OzContext", Namespace = "Ozeki")]
    public class OzContext
    {
        public Dictionary<string, object> Data = new Dictionary<string, object>();
    }
}
