/*
 * A power that, once it has an owner, registers an outgoing interceptor that passes each outgoing
 * task to OzTests.PerformTest.
 */
namespace Ozeki
{
    public class OzPowerTestIntercept : OzPowerOfC
    {
        protected override void OwnerSet()
        {
            registerInterceptor();
        }

        protected override void Start()
        {
        }

        private void registerInterceptor()
        {
            if (this.C.Msg == null)
                return;


            // Interception is switched on only long enough to register, then set back to its
            // previous value.
            var old = this.C.Msg.InterceptionAllowed;
            this.C.Msg.InterceptionAllowed = true;  
            this.C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("PowerTest/Out/Inject", messageInterceptor));
            this.C.Msg.InterceptionAllowed = old;
        }

        private bool messageInterceptor(OzMessageDeliveryTask task)
        {
            return OzTests.PerformTest(this.C, task);
        }



    }
}
