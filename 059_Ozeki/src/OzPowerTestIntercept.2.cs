/*
 * Once attached to a connection, registers an outgoing-message interceptor that passes each
 * message and the owning connection to OzTests.PerformTest, which then acts on test commands.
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
			if (base.C.Msg == null)
			{
				return;
			}
			// Interception is switched on only for the registration call, and the connection's
			// previous setting is put back afterwards.
			bool interceptionAllowed = base.C.Msg.InterceptionAllowed;
			base.C.Msg.InterceptionAllowed = true;
			base.C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("PowerTest/Out/Inject", messageInterceptor));
			base.C.Msg.InterceptionAllowed = interceptionAllowed;
		}

		private bool messageInterceptor(OzMessageDeliveryTask msg)
		{
			OzTests.PerformTest(base.C, msg);
			return false;
		}
	}
}
