/*
 * Task list for identifying the remote party, built entirely in its constructor.
 */
namespace Ozeki
{
    public class OzBP_IdentifyRemoteParty:OzTaskList<OzTask>
    {

        /// <summary>
        /// The base constructor runs first, then the six steps in a fixed order: customer, IP
        /// address, location, computer, person, access channel.
        /// </summary>
        public OzBP_IdentifyRemoteParty() :base()
        {
            IdentifyCustomer();
            IdentifyCustomerIPAddress();
            IdentifyCustomerLocation();
            IdentifyCustomerComputer();
            IdentifyCustomerPerson();
            IdentifyCustomerAccessChannel();
        }

        private void IdentifyCustomer()
        {
            
        }
        private void IdentifyCustomerIPAddress()
        {

        }
        private void IdentifyCustomerLocation()
        {

        }
        private void IdentifyCustomerComputer()
        {

        }
        private void IdentifyCustomerPerson()
        {

        }
        private void IdentifyCustomerAccessChannel()
        {

        }

    }


}
