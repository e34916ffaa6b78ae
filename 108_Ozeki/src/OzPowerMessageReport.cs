/*
 * Ties a reporting power to a connection's message queues by attaching handlers for inbound
 * messages and for accepted and rejected outbound submits. OwnerSet subscribes the three handlers
 * on the owner's queue manager, and OwnerUninstalled removes them before the base uninstall runs.
 * Each handler is called with the OzMessageDeliveryTask that was added to its queue.
 */
using Ozeki.Ext.SMS;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Power that reports the message traffic of a user.
	/// 
	/// </summary>
	[OzA_Icon("OzIcon_business_and_people/045-investment-1.svg")]
	[OzA_NiceTypeName("Reports")]
	[OzA_Description("This power allows you to display the message traffice of a user in a visual form.")]
	[DataContractAttribute(Name = "OzPowerMessageReport", Namespace = "Ozeki")]
	public class OzPowerMessageReport : OzPowerOfC
	{
		#region Usage
		
		private void Out_Submit_Rejected_OnItemAdded (object sender, OzEventArgs<OzMessageDeliveryTask> e)
		{
		}
		
		private void Out_Submit_Accepted_OnItemAdded (object sender, OzEventArgs<OzMessageDeliveryTask> e)
		{
		}

		void In_OnItemAdded(object sender, OzEventArgs<OzMessageDeliveryTask> e)
		{
		}

		protected override void OwnerSet ()
		{
			// Subscribing in OwnerSet rather than the constructor is required because the
			// connection C is available only once the owner is set.
			C.Msg.Qm.In.OnItemAdded+=In_OnItemAdded;
			C.Msg.Qm.Out_Submit_Accepted.OnItemAdded+=Out_Submit_Accepted_OnItemAdded;
			C.Msg.Qm.Out_Submit_Rejected.OnItemAdded+=Out_Submit_Rejected_OnItemAdded;
		}
		
		public override void OwnerUninstalled()
		{

			// The same method groups are removed so the queues stop calling into this power after
			// it is uninstalled; removal must happen before base.OwnerUninstalled.
			C.Msg.Qm.In.OnItemAdded-=In_OnItemAdded;
			C.Msg.Qm.Out_Submit_Accepted.OnItemAdded-=Out_Submit_Accepted_OnItemAdded;
			C.Msg.Qm.Out_Submit_Rejected.OnItemAdded-=Out_Submit_Rejected_OnItemAdded;
			
			base.OwnerUninstalled();
		}
		
		protected override void SafeDispose()
		{
			// Adds nothing beyond the base disposal.
			base.SafeDispose();
		}
		
		#endregion
	}
}
