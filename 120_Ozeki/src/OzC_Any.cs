using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A routing destination that stands for any connection: a message sent to it goes to one of
    /// the connections it accepts. This one accepts every connection; subclasses narrow it.
    /// </summary>
    [OzA_NiceTypeName("Any connection")]
    [DataContract(Name = "OzC_Any", Namespace = "Ozeki")]
    public class OzC_Any : OzC
    {
        public virtual OzC[] selectAllPossibleDestinations(OzC[] availableDestinations)
        {
            if (availableDestinations == null)
            {
                return new OzC[0];
            }
            return availableDestinations.Where(x => x != null && !(x is OzC_Any)).ToArray();
        }

        /// <summary>
        /// One of the accepted destinations, chosen at random; null when there is none.
        /// </summary>
        public virtual OzC selectPreferedDestination(OzC[] availableDestinations)
        {
            OzC[] destinations = selectAllPossibleDestinations(availableDestinations);
            if (destinations.Length == 0)
            {
                return null;
            }
            return destinations[OzRandomProvider.Instance.GetNext(destinations.Length)];
        }

        public bool isPossibleDestination(OzC c)
        {
            return c != null && selectAllPossibleDestinations(new OzC[] { c }).Length > 0;
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Hidden;
        }
    }
}
