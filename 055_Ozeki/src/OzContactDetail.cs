using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One detail of a contact: a phone number, an e-mail address, a name ... Each kind is a type
    /// of its own (OzContactDetail_PhoneNumber, OzContactDetail_EmailAddress ...) that gives the
    /// value its form, list and validator.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Contact detail")]
    [OzA_TypeDescription(BaseType = true)]
    [DataContract(Name = "OzContactDetail", Namespace = "Ozeki")]
    public class OzContactDetail : OzManagedItem
    {
        /// <summary>
        /// The value of the detail (e.g. the phone number). It is stored as this class's member,
        /// as the serializer leaves out the overrides the detail kinds declare.
        /// </summary>
        [DataMember]
        public virtual string DataValue { get; set; }

        /// <summary>
        /// The keyword the detail is named by, ${Keyword} in message texts: the nice name of its
        /// kind (e.g. "Phone").
        /// </summary>
        public virtual string Keyword
        {
            get { return OzA_NiceTypeName.GetName(GetType()); }
        }

        public override string ToString()
        {
            return Keyword + ": " + DataValue;
        }
    }
}
