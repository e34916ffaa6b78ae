/*
 * Product purchase workflow: the constructor queues identifying the customer by form and then
 * saying thank you, in that order.
 */
namespace Ozeki
{
    public class OzBP_ProductPurchase : OzTaskList
    {
        public OzBP_ProductPurchase():base()
        {
            Tasks.Add(IdentifyCustomer());
            Tasks.Add(SayThankYou());
        }

        private OzTask IdentifyCustomer()
        {
            return new OzBP_IdentifyCustomerByForm();
        }

        private OzTask SayThankYou()
        {
            return new OzBP_SayThankYou();
        }
       
    
    }
}
