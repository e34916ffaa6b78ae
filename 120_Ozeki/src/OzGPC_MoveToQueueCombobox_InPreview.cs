/*
 * Move-to-queue combo for a single task: it passes no grid to its base and overrides
 * GetSelectedItems, so Move always acts on only the task given at construction.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_MoveToQueueCombobox_InPreview : OzGPC_Combobox_MoveMessages
    {
        OzMessageDeliveryTask _task;
        public OzGPC_MoveToQueueCombobox_InPreview(OzMessageDeliveryTask task, OzQueue currentQueue) : base(null!, currentQueue) 
        {
            _task = task;
        }
        protected override List<OzMessageDeliveryTask> GetSelectedItems()
        {
            return new List<OzMessageDeliveryTask>() { this._task };
        }
    }
}
