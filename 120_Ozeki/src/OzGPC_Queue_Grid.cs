/*
 * A grid listing a queue's delivery tasks, with an extra action control for moving selected
 * messages to another queue. Removing rows moves them to the queue manager's Deleted queue. Rows
 * whose message is highlighted get a red background. This is applied when a row is created and
 * reapplied to rows involved in a selection change. The base selected-row formatting hooks are
 * overridden to do nothing.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Queue_Grid : OzGPC_Grid<OzMessageDeliveryTask>
    {
        OzQueue _ng_queue;

        public OzGPC_Queue_Grid(OzQueue ng_queue, OzEntityDescription entityDescription)
            : base(ng_queue, entityDescription, null, true)
        {
            _ng_queue = ng_queue;

            OzGPC_Combobox_MoveMessages btnMoveUp = new OzGPC_Combobox_MoveMessages(this, ng_queue);
            ActionsButtons.Add(btnMoveUp);
        }

        /// <summary>
        /// Selected rows are moved rather than removed, and isDispose is not used here.
        /// </summary>
        public override void RemoveRecords(bool isDispose = true)
        {
            _ng_queue.Move(_ng_queue.Qm.Deleted, SelectedRows);
        }

		protected override OzGPC_GridTableRow CreateRow(OzGridRecord row, List<int> hiddenList, int index)
		{
			var r = base.CreateRow(row, hiddenList, index);
			var task = ((row.Object as OzMessageDeliveryTask));
			if (task != null)
			{
				MakeImportant(task, r);
			}
            
            return r;
		}

		/// <summary>
		/// Rows that are already disposed are skipped. A message that is not highlighted has its
		/// background colour removed, so the row returns to the default background.
		/// </summary>
		void MakeImportant(OzMessageDeliveryTask task, OzGPC_GridTableRow gridRow)
		{
			if (gridRow.IsDisposed)
				return;

			if (task.Message.IsHighlighted)
			{
                gridRow.CSS.Background.Color = OzColor.Red;
			}
			else
			{
				gridRow.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Color);
			}
			gridRow.RefreshStyle();
		}

        protected override void Table_SelectionChanged(object sender, TableSelectionChangedArgs e)
        {
			base.Table_SelectionChanged(sender, e);
			if (e.CurrentRow != null)
			{
				MakeImportant((e.CurrentItem.Record.Object as OzMessageDeliveryTask), e.CurrentRow);
			}
			if (e.PreviousItem != null)
			{
				MakeImportant((e.PreviousItem.Record.Object as OzMessageDeliveryTask), e.PreviousItem);
			}
		}

        protected override void FormatSelectedRow(OzGPC_GridTableRow row)
        {
		}

		protected override void UnformatSelectedRow() { }


		public override void SetSelectedRow(OzGPC_GridTableRow row) { }
	}
}
