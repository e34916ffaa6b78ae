using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A kind of contact info (Email, Phone, Twitter ...); its ID is what a contact info record
    /// stores, its Name what is shown.
    /// </summary>
    [OzA_NiceTypeName("Contact info type")]
    [DataContract(Name = "OzContactInfoType", Namespace = "Ozeki")]
    public class OzContactInfoType : OzManagedItemWithName
    {
    }
}
