/*
 * Builds a horizontal strip with a combo box of target queues and a Move button that moves
 * delivery tasks out of one queue into another. The constructor picks one of two option sets,
 * depending on whether the connection has the OzPowerFolderListNice power, then adds the combo and
 * the button. Each option's value is a queue type's nice name. A Move click maps the selected
 * value back to an OzQType, gets the tasks to move from GetSelectedItems, and then either
 * resubmits them through the connection's outgoing path (for Out) or has the queue manager move
 * them. Subclasses override GetSelectedItems to act on tasks other than the grid selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ozeki
{
    public class OzGPC_Combobox_MoveMessages : OzGPC_List
    {
        /// <summary>
        /// Decided once in the constructor; it picks which option set fillOptions writes.
        /// </summary>
        OzViewMode ViewMode;

        private OzGPC_Button? _moveBt = null;
        /// <summary>
        /// Public so that enclosing controls can restyle the combo, as the message preview does.
        /// </summary>
        public OzGPC_ComboBox? Combo = null;
        private OzGPC_Queue_Grid _grid;
        private OzQManager _Qmanager;
        private OzQueue _queue;
        private OzC C;

        private enum OzViewMode { StandardFolders=0, NiceFolders = 1 }

        /// <summary>
        /// queue must not be null because its Qm is read at once; grid is read only by the base
        /// GetSelectedItems, so it can be null when that method is overridden.
        /// </summary>
        public OzGPC_Combobox_MoveMessages(OzGPC_Queue_Grid grid, OzQueue queue)
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "10px";
            _queue = queue;
            _Qmanager = queue.Qm;
            this.C= _Qmanager.C;
            this._grid = grid;
            this.ViewMode = OzViewMode.StandardFolders;
            
            // With this power the shorter "nice" folder set is offered instead of the standard
            // one.
            if (C.PowerHost.HasPower<OzPowerFolderListNice>())
            {
                ViewMode = OzViewMode.NiceFolders;
            }
            Add(createCombo());
            Add(createMoveButton());
        }

        private OzGPC createCombo()
        {
            this.Combo = new OzGPC_ComboBox(CyneTraStrings.RandomIntString());
            this.Combo.CSS.Box.Width = "92px";
            this.Combo.CSSUpdate();

            fillOptions();

            return this.Combo;
        }
        private void fillOptions()
        {
            if(this.ViewMode== OzViewMode.StandardFolders)
            {
                fillOptions_Standard();
                return;
            }

            fillOptions_Nice();
        }
        /// <summary>
        /// Offers up to eight standard queues and leaves out the current one, so a move always
        /// targets a different queue. The first argument, the nice type name, is the value that
        /// JS_OnClick maps back to a queue type.
        /// </summary>
        private void fillOptions_Standard()
        {
            if (_queue.QType != OzQType.In)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.In), "Accepted");
            if (_queue.QType != OzQType.In_Processing_Failed)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.In_Processing_Failed), "Accept failed");
            if (_queue.QType != OzQType.In_Processing_Postponed)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.In_Processing_Postponed), "Accept postponed");

            if (_queue.QType != OzQType.Out)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out), "Forwarded");
            if (_queue.QType != OzQType.Out_Submit_Accepted)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out_Submit_Accepted), "Forward processed");
            if (_queue.QType != OzQType.Out_Submit_Rejected)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out_Submit_Rejected), "Forward rejected");
            if (_queue.QType != OzQType.Out_Submit_Postponed)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out_Submit_Postponed), "Forward postponed");

            if (_queue.QType != OzQType.Deleted)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Deleted), "Deleted");
        }

      

        /// <summary>
        /// Offers only Inbox, Outbox, Sent, Not sent and Deleted, minus the current queue; in the
        /// Out view, for example, the list is Inbox, Sent, Not sent, Deleted.
        /// </summary>
        private void fillOptions_Nice()
        {
            if (_queue.QType != OzQType.In)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.In), "Inbox");
          
            if (_queue.QType != OzQType.Out)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out), "Outbox");
            if (_queue.QType != OzQType.Out_Submit_Accepted)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out_Submit_Accepted), "Sent");
            if (_queue.QType != OzQType.Out_Submit_Rejected)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Out_Submit_Rejected), "Not sent");
            if (_queue.QType != OzQType.Deleted)
                this.Combo!.AddOption(OzA_NiceTypeName.Get(OzQType.Deleted), "Deleted");
        }
        private OzGPC createMoveButton()
        {
            _moveBt = new OzGPC_Button("Move");
            _moveBt.JS.OnClick += JS_OnClick;

            return _moveBt;
        }

        /// <summary>
        /// Each guard ends the click quietly: an option that matches no queue type, an empty
        /// selection, or a target equal to the current queue.
        /// </summary>
        private void JS_OnClick(object? sender, OzAjaxUpdateArgs e)
        {
            OzQType selectedQ = getQueueType(this.Combo!.SelectedOption.Value);

            if (selectedQ == OzQType.None)
                return;

            List<OzMessageDeliveryTask> selectedItems = GetSelectedItems();
            if (selectedItems.Count == 0)
                return;

            if (_queue is null)
                return;

            if (_queue.QType == selectedQ)
                return;

            moveMessage(selectedQ, selectedItems);
        }

        /// <summary>
        /// A move to Out removes the tasks from the current queue, then clears each task's routing
        /// result and target connection and marks its message NotYetSubmitted before handing it to
        /// C.Msg.Out; any other target goes through the queue manager's MoveTasks.
        /// </summary>
        private void moveMessage(OzQType toQ, List<OzMessageDeliveryTask> selectedItems)
        {
            // GetQueue gives null for types with no mapped queue, and then nothing is moved.
            OzQueue newQueue = GetQueue(toQ);
            if (newQueue is null)
                return;

            if (toQ == OzQType.Out)
            {
                _queue.Remove(selectedItems, true);
                Parallel.ForEach(selectedItems, sel =>
                {
                    sel.RoutingResult = null;
                    sel.Message.DeliveryStatus = OzMessageDeliveryStatus.NotYetSubmitted;
                    sel.Message.ToConnection = null;
                });

                this.C.Msg.Out(selectedItems.ToArray());
            }
            else
                _Qmanager.MoveTasks(_queue, newQueue, selectedItems);
        }

        /// <summary>
        /// Scans every OzQType and returns the first whose nice name equals the combo value, or
        /// None when none match.
        /// </summary>
        private OzQType getQueueType(string comboValue)
        {
            foreach (var item in Enum.GetValues(typeof(OzQType)))
            {
                if (OzA_NiceTypeName.Get((OzQType)item) == comboValue)
                    return (OzQType)item;
            }
            return OzQType.None;
        }

        /// <summary>
        /// Defaults to the grid's selected rows; subclasses that pass no grid must override this.
        /// </summary>
        protected virtual List<OzMessageDeliveryTask> GetSelectedItems()
        {
            return this._grid.SelectedRows;
        }

        /// <summary>
        /// Only the eight types offered in the combo map to a queue-manager queue; the delivered
        /// and delivery-failed types and any others return null.
        /// </summary>
        private OzQueue GetQueue(OzQType selected)
        {
            OzQueue queue = null;
            switch (selected)
            {
                case OzQType.In:
                    queue = this._Qmanager.In;
                    break;
                case OzQType.In_Processing_Failed:
                    queue = this._Qmanager.In_Processing_Failed;
                    break;
                case OzQType.In_Processing_Postponed:
                    queue = this._Qmanager.In_Processing_Postponed;
                    break;
                case OzQType.Out:
                    queue = this._Qmanager.Out;
                    break;
                case OzQType.Out_Submit_Accepted:
                    queue = this._Qmanager.Out_Submit_Accepted;
                    break;
                case OzQType.Out_Submit_Rejected:
                    queue = this._Qmanager.Out_Submit_Rejected;
                    break;
                case OzQType.Out_Submit_Postponed:
                    queue = this._Qmanager.Out_Submit_Postponed;
                    break;
                case OzQType.Deleted:
                    queue = this._Qmanager.Deleted;
                    break;
                case OzQType.Out_Submit_Accepted_Delivered:
                    break;
                case OzQType.Out_Submit_Accepted_DeliveryFailed:
                    break;
                default:
                    break;
            }
            return queue;
        }

        /// <summary>
        /// The combo is disposed first and then the button, and both are released before
        /// base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (base.IsDisposed)
                return;// no double disposing.
            lock (SYNC)
            {
                if (base.IsDisposed)
                    return; // another thread may have disposed this while we were waiting for the lock.

                disposeCombo();

                disposeMoveBtn();

                base.Dispose();
            }
        }

        /// <summary>
        /// The click handler is detached before disposal so the button's script events no longer
        /// reference this control; nulling the field makes a later call skip the block.
        /// </summary>
        private void disposeMoveBtn()
        {
            if (this._moveBt is not null)
            {
                if (this._moveBt.JS is not null)
                    this._moveBt.JS.OnClick -= JS_OnClick;
                _moveBt.Dispose();
                _moveBt = null;
            }
        }
        /// <summary>
        /// Nulling Combo after disposal makes repeated calls do nothing.
        /// </summary>
        private void disposeCombo()
        {
            if (this.Combo is not null)
            {
                this.Combo.Dispose();
                this.Combo = null;
            }
        }
    }
}
