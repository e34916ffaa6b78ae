/*
 * Builds the expanded preview of one message delivery task inside a grid: a "Content" caption row,
 * a row of actions, and a table of addresses, content, send and receive times and task ID. The
 * action row offers a highlight toggle, a details link, a move-to-queue combo and a Delete button.
 * The task's queue is found through its item manager, as the default manager for delivery tasks;
 * when that is not an OzQueue, the combo is left out and Delete does nothing. Highlighting is
 * painted on the grid row, which is known only after SetRow, so ImportantState needs Row set
 * first.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_MessagePreviewInGridYellow : OzGPC_GridPreview
    {
        /// <summary>
        /// Extends the base head list with NGEnvelopePreview.css so the page loads that stylesheet
        /// along with this control.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("NGEnvelopePreview.css"));
            return head;
        }
        #region Fields

        private OzGPC_Button? _deleteButton = null;
        private OzGPC_Label? _markAsImportant = null;
        private OzMessageDeliveryTask? _task = null;
        private OzGPC_LinkDetails_EnvDeliveryTask? _detailsTask = null;
        private const string MarkasImportant = "Mark as important";
        private const string MarkasnotImportant = "Mark as not important";
        /// <summary>
        /// Set while building the action row; null means no move combo was added and Delete_OnClick
        /// returns at once.
        /// </summary>
        private OzQueue? _queue = null;

        #endregion
        #region constructors
        /// <summary>
        /// Builds no rows and leaves the task unset.
        /// </summary>
        public OzGPC_MessagePreviewInGridYellow() : base(OzListItemType.Vertical, "5px") { }
        /// <summary>
        /// The details link is created before the rows because the second row places it; the rows
        /// are added in display order.
        /// </summary>
        public OzGPC_MessagePreviewInGridYellow(OzMessageDeliveryTask task) : base(OzListItemType.Vertical, "5px")
        {
            AddClass("NGEnvelopePreview");
            this._task = task;
            _detailsTask = new OzGPC_LinkDetails_EnvDeliveryTask(_task);
            CreateFirstRow_TypeName();
            CreateSecondRow_Buttons();
            CreateThirdRow();
        }
        #endregion
        private void CreateFirstRow_TypeName()
        {
            OzGPC_List list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0"
            };
            list.CSS.Box.Width = "100%";
            list.CSSUpdate();

            OzGPC_Label typeLabel = new OzGPC_Label("Content");
            typeLabel.CSS.Box.MarginRight = "10px";
            typeLabel.CSS.Text.FontSize = "10px";
            typeLabel.CSSUpdate();
            list.AddItems(typeLabel);
            Add(list);
        }
        /// <summary>
        /// Marked-as-important and details links go into a left-hand group, and the move and delete
        /// controls go into a group pushed right by an automatic left margin.
        /// </summary>
        private void CreateSecondRow_Buttons()
        {

            OzGPC_List bList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0"
            };
            bList.CSS.Box.Width = "100%";
            bList.CSSUpdate();

            this._markAsImportant = new OzGPC_Label(MarkasImportant);
            this._markAsImportant.JS.Script.InitScript(OzScriptType.OnClick, null);
            // Stops the click from propagating, so enclosing elements do not also handle a click
            // on this label.
            this._markAsImportant.JS.Script.OnClick.Function.IsStopPropagation = true;
            this._markAsImportant.JS.OnClick += MarkAsImportant_OnClick;
            OzGPC_List controllsRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0.5em"
            };
            controllsRow.CSS.Box.MarginLeft = "auto";
            controllsRow.CSS.Box.AlignItems = BoxAlignItems.Center;
            controllsRow.CSSUpdate();

            // The queue is the task's item manager's default manager for delivery tasks; the "as"
            // cast leaves _queue null when that is not an OzQueue.
            OzItemManager? baseIm = _task.M.GetItemManager() as OzItemManager;
            _queue = (baseIm.GetDefaultItemManagerWithType<OzMessageDeliveryTask>()) as OzQueue;
            if (_queue is not null)
            {
                // The combo works on this task's queue and overrides its selection to this single
                // task.
                var combo = new OzGPC_MoveToQueueCombobox_InPreview(this._task, _queue);
                combo.Combo.CSS.Background.Color = OzColor.White;
                combo.Combo.CSSUpdate();

                OzGPC_Label moveQueueLabel = new OzGPC_Label("Move to:");
                moveQueueLabel.CSS.Box.MarginRight = "40px";
                moveQueueLabel.CSSUpdate();
                controllsRow.Add(moveQueueLabel);
                controllsRow.Add(combo);
            }

            _deleteButton = new OzGPC_Button("Delete");
            _deleteButton.JS.OnClick += Delete_OnClick;
            controllsRow.Add(_deleteButton);

            OzGPC_List functionsRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            functionsRow.Class += " NGEnvelopeFunctionLabel";

            functionsRow.AddItems(_markAsImportant, new OzGPC_Label("|", "16px"), _detailsTask);
            bList.AddItems(functionsRow, controllsRow);
            Add(bList);


        }
        /// <summary>
        /// In the Deleted queue the task is removed outright; from any other queue it is moved to
        /// Deleted, e.g. a task in Out goes to Deleted and a second delete there removes it.
        /// </summary>
        private void Delete_OnClick(object? sender, OzAjaxUpdateArgs e)
        {
            if (this._queue is null)
                return;

            if (this._queue.QType == OzQType.Deleted)
            {
                this._queue.Remove(this._task);
                return;
            }

            this._queue.Move(this._queue.Qm.Deleted, this._task);
        }
        /// <summary>
        /// Flips the highlight flag and pushes the task back through the item manager so the change
        /// is stored, then repaints the row colour and label through ImportantState.
        /// </summary>
        private void MarkAsImportant_OnClick(object? sender, OzAjaxUpdateArgs e)
        {
            // Toggles the flag locally first; it is stored only when a default delivery-task
            // manager is found.
            this._task!.Message.IsHighlighted = !this._task.Message.IsHighlighted;

            var x = this._task.M.GetItemManager() as OzItemManager;

            var im = x.GetDefaultItemManagerWithType<OzMessageDeliveryTask>();

            if (im != null)
                im.UpdateItem(this._task);

            ImportantState(this._task, true);

        }
        /// <summary>
        /// A highlighted message gets a red row background and the "not important" label; otherwise
        /// the colour property is removed. With refresh true, RefreshStyle and Refresh push the
        /// change after a click; with false, as in SetRow, only CSSUpdate applies the style.
        /// </summary>
        private void ImportantState(OzMessageDeliveryTask _envelope, bool refresh)
        {
            if (_envelope.Message.IsHighlighted)
            {
                Row!.CSS.Background.Color = OzColor.Red;
                this._markAsImportant!.Text = MarkasnotImportant;
            }
            else
            {
                Row!.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Color);
                this._markAsImportant!.Text = MarkasImportant;
            }
            if (refresh)
            {
                Row!.RefreshStyle();
                this._markAsImportant.Refresh();

            }
            else
            {
                Row!.CSSUpdate();
            }
        }
        /// <summary>
        /// Places the address and content table in the left cell and the times and ID table in the
        /// right cell; the right cell gets zero width and an automatic left margin so it sits at
        /// the right edge.
        /// </summary>
        private void CreateThirdRow()
        {
            var mainTable = new OzGPC_Table();
            mainTable.Class += " NGEnvelopeTable";

            var labelList = new OzGPC_List() { ItemDistance = "1em" };

            var labelTable = getPreviewGPC(this._task!);
            labelList.Add(labelTable);

            var rightSideColumn = createTaskDatesAndMessageID();
            rightSideColumn.CSS.Box.Width = "0";
            rightSideColumn.CSS.Box.MarginLeft = "auto";
            rightSideColumn.CSSUpdate();

            var tableRow = new OzGPC_TableRow();
            tableRow.AddTableData(labelList, 1);
            tableRow.AddTableData(rightSideColumn, 1);
            mainTable.AddRow(tableRow);

            Add(mainTable);
        }
        /// <summary>
        /// Sent Time comes from TimeToSend and Received Time from the first delivery report's
        /// SubmitDate, both as two-digit year, month, day and 24-hour time; Received Time stays
        /// empty with no reports, and Task ID is always shown.
        /// </summary>
        private OzGPC createTaskDatesAndMessageID()
        {
            OzGPC_Table taskTable = new OzGPC_Table();
            taskTable.Class += " NGEnvelopeTable";
            if (this._task.Message is not null)
            {
                string createTimeStr = this._task.Message.TimeToSend.ToString("yy-MM-dd HH:mm:ss");
                taskTable.AddRow(CreateRow("Sent Time:", createTimeStr));

                // Reads a copy of the delivery report list, so only its first entry is used here.
                List<OzDeliveryReport> headels = this._task.Message.GetDeliveryReportListCopy();
                if (headels.Count > 0)
                {
                    string submitTimeStr = headels[0].SubmitDate.ToString("yy-MM-dd HH:mm:ss");
                    taskTable.AddRow(CreateRow("Received Time:", submitTimeStr));
                }
                else
                {
                    taskTable.AddRow(CreateRow("Received Time:", ""));
                }
            }
            taskTable.AddRow(CreateRow("Task ID:", this._task.ID));

            return taskTable;
        }
        /// <summary>
        /// Both cells are plain text, unlike GetRow, which wraps each value in a label.
        /// </summary>
        private OzGPC_TableRow CreateRow(string key, string value)
        {
            OzGPC_TableRow row = new OzGPC_TableRow();
            row.AddTableData(key);
            row.AddTableData(value);

            return row;
        }
        /// <summary>
        /// The base stores the row first because ImportantState paints Row; passing false applies
        /// the initial style without a client refresh.
        /// </summary>
        public override void SetRow(OzGPC_GridTableRow row)
        {
            base.SetRow(row);
            ImportantState(_task!, false);
        }
        /// <summary>
        /// Put the data of the message delivery task together and convert it to gpc
        /// </summary>
        /// <param name="task">The task to preview</param>
        private OzGPC getPreviewGPC(OzMessageDeliveryTask task)
        {
            // The four address rows appear only when the task has a message, and the content row
            // is always added.
            OzGPC_Table mainTable = new OzGPC_Table();
            
            if (task.Message is not null)
            {
                mainTable.AddRow(this.GetRow("From connection", task.Message.FromConnection));
                mainTable.AddRow(this.GetRow("From address", task.Message.FromAddress));
                mainTable.AddRow(this.GetRow("To connection", task.Message.ToConnection));
                mainTable.AddRow(this.GetRow("To address", task.Message.ToAddress));
            }
            mainTable.AddRow(this.GetRow("Content", task.ContentAsString));

            return mainTable;
        }
        /// <summary>
        /// Adds a colon to the caption, e.g. "To address" becomes "To address:", and puts it and
        /// the value in two single-span cells.
        /// </summary>
        private OzGPC_TableRow GetRow(string td1, string content)
        {
            OzGPC_TableRow row = new OzGPC_TableRow();
            OzGPC_Label fromConnLabel = new OzGPC_Label(td1 + ":");

            row.AddTableData(fromConnLabel, 1);

            OzGPC_Label content1 = new OzGPC_Label(content);
            row.AddTableData(content1, 1);

            return row;
        }
        #region IDisposable
        /// <summary>
        /// Standard disposability pattern.
        /// </summary>
        public override void Dispose()
        {
            if (base.IsDisposed)
                return;// no double disposing.
            lock (SYNC)
            {
                if (base.IsDisposed)
                    return; // another thread may have disposed this while we were waiting for the lock.

                // Each click handler is detached before its control is disposed, so disposed
                // controls no longer call back into this preview.
                if (_deleteButton != null)
                {
                    if (_deleteButton.JS != null)
                        _deleteButton.JS.OnClick -= this.Delete_OnClick;

                    _deleteButton.Dispose();
                    _deleteButton = null;
                }

                if (_markAsImportant != null)
                {
                    if (_markAsImportant.JS != null)
                        _markAsImportant.JS.OnClick -= this.MarkAsImportant_OnClick;

                    _markAsImportant.Dispose();
                    _markAsImportant = null;
                }
                base.Dispose();
            }
        }

        #endregion
    }
}
