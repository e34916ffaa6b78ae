/*
 * Callbacks for when a delivery task is added, updated or deleted.
 */
namespace Ozeki
{
	internal interface IOzImapMailbox
	{
		void OnTaskAdded(OzMessageDeliveryTask task);

		void OnTaskUpdated(OzMessageDeliveryTask task);

		void OnTaskDeleted(OzMessageDeliveryTask task);
	}
}
