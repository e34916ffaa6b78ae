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
        public OzContextData Data = new OzContextData();
    }

    /// <summary>
    /// A context's data by name; a name nothing was stored under reads as null.
    /// </summary>
    public class OzContextData : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}
