/*
 * Label showing the machine's default IP address. It subscribes to the IP-updated event in its
 * constructor and unsubscribes in Dispose.
 */
namespace Ozeki
{
	public class OzGPC_Label_CurrentIP : OzGPC_Label
	{
		public OzGPC_Label_CurrentIP()
		{
			base.Text = OzNetworkInfo.Instance.DefaultIP.ToString();
			subscribeForNetworkChangeEvents();
		}

		public override void Dispose()
		{
			unsubscribeFromNetworkChangeEvents();
			base.Dispose();
		}

		public void subscribeForNetworkChangeEvents()
		{
			OzFeatureMyComputer.Instance.OnIPUpdated += Instance_OnIPUpdated;
		}

		private void Instance_OnIPUpdated(object sender, OzEventArgs<string> e)
		{
			// Re-reads the default IP instead of using the event argument, then refreshes so the
			// new text is sent.
			base.Text = OzNetworkInfo.Instance.DefaultIP.ToString();
			Refresh();
		}

		public void unsubscribeFromNetworkChangeEvents()
		{
			OzFeatureMyComputer.Instance.OnIPUpdated -= Instance_OnIPUpdated;
		}
	}
}
