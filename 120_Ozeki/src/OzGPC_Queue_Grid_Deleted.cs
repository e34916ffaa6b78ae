/*
 * A grid for the deleted-messages queue, where removing rows takes them out of the item manager
 * and passes isDispose through, instead of moving them to Deleted again.
 */
namespace Ozeki
{
    public class OzGPC_Queue_Grid_Deleted : OzGPC_Queue_Grid
    {
        public OzGPC_Queue_Grid_Deleted(OzQueue ng_queue, OzEntityDescription entityDescription)
            : base(ng_queue, entityDescription)
        {
        }

        public override void RemoveRecords(bool isDispose = true)
        {
            ItemManager.Remove(SelectedRows, isDispose);
        }
    }
}
