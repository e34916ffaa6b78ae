/*
 * A scrollable variant of the blue install list that builds an OzGPC_InstallSoloItem for each type
 * and re-raises each row's OnTypeSelected as its own event, passing the same arguments through to
 * its subscriber.
 */
using System;

namespace Ozeki
{
	public class OzGPC_InstallSoloList : OzGPC_BlueInstallList
	{
		public OzGPC_InstallSoloList()
		{
			CSS.Box.Overflow = BoxOverflow.Auto;
			CSSUpdate();
		}

		protected override OzGPC CreateInstallItem(Type type)
		{
			var gpc = new OzGPC_InstallSoloItem(type);
			gpc.OnTypeSelected += Ret_OnTypeSelected;
			return gpc;
		}


		private void Ret_OnTypeSelected(object sender, OzTypeArgs e)
		{
			callOnTypeSelected(e);
		}

		#region events
		//------------------------------------------------------------
		public event EventHandler<OzTypeArgs> OnTypeSelected;
		//------------------------------------------------------------

		private void callOnTypeSelected(OzTypeArgs t)
		{
			OnTypeSelected.Raise(this, t);
		}
		#endregion

		public override void IndexB(OzHttpRequestParams r)
		{
			base.IndexB(r);
		}
	}
}
