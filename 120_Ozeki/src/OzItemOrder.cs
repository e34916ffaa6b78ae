using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Sort order of a list: the property to sort by and the direction. Grids keep it in the
    /// session, so it is serializable.
    /// </summary>
    [DataContract(Name = nameof(OzItemOrder), Namespace = "Ozeki")]
    public class OzItemOrder
    {
        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public OzOrderDirection Direction { get; set; }

        public override string ToString()
        {
            return PropertyName + " " + Direction;
        }
    }
}
