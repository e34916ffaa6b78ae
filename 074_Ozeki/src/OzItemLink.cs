using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A stored link between two items: A is the owner's ID, B the linked item's ID (e.g. a
    /// computer and one of its IP addresses).
    /// </summary>
    [DataContract(Name = "OzItemLink", Namespace = "Ozeki")]
    public class OzItemLink : OzManagedItem
    {
        [DataMember]
        public virtual string A { get; set; }

        [DataMember]
        public virtual string B { get; set; }
    }

    /// <summary>
    /// The items of a source manager that are linked to an owner: the selection holds the items
    /// whose ID is the B of a link (of the link manager) whose A is the owner's ID.
    /// </summary>
    public class OzItemManagerSelectionWithOwner<T> : OzItemManagerSelection<T> where T : OzManagedItem, new()
    {
        public OzItemManagerSelectionWithOwner(OzManagedItem owner, OzItemManager<T> selectionSource, Type linkType, OzItemManager linkManager)
            : base(selectionSource)
        {
            SetItemIDs(linkManager.GetItems().OfType<OzItemLink>().Where(x => linkType.IsInstanceOfType(x) && x.A == owner.ID).Select(x => x.B).ToList());
        }
    }
}
