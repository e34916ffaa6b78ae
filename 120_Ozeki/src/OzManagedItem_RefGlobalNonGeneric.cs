using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A reference to an item of a global (default) item manager, kept by the item's ID only, so
    /// it survives saving and loading. The generic subclass knows the item type and its manager.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class OzManagedItem_RefGlobalNonGeneric
    {
        /// <summary>
        /// ID of the referenced item; null until an item is chosen.
        /// </summary>
        [DataMember]
        public string ID;

        /// <summary>
        /// The manager that holds the referenced item.
        /// </summary>
        public abstract OzItemManager ItemManagerNonGeneric();
    }
}
