/*
 * Builds a vertical details panel for one message delivery task. It has a header row with a title,
 * an importance toggle, an optional move-to-queue combobox, a Delete button and a close label.
 * Below the header comes a tabbed body, built only when the task carries a message. The
 * constructor builds the header before the body, and createHeader fills the _markAsImportant and
 * _close fields before it places them. The click handlers work on the queue found while building
 * the header and on the task's message, and Dispose detaches those handlers before disposing the
 * controls.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_EnvelopeDeliveryTaskDetails : OzGPC_List
	{
		private OzGPC _close;
		/// <summary>
		/// Default item manager for delivery tasks, set in createHeader; it stays null when that
		/// manager is not an OzQueue, which hides the move combobox and makes Delete do nothing.
		/// </summary>
		private OzQueue _queue;
		private OzGPC_Button _deleteButton;
		private OzMessageDeliveryTask _task;
		private OzGPC_Label _markAsImportant;
		private OzGPC_Container _containerBody;
		private OzGPC_Container _containerTitle;

		/// <summary>
		/// The label shows the action a click will take, so a highlighted message shows the "not
		/// important" text.
		/// </summary>
		private const string MarkasImportant = "Mark as important";
		private const string MarkasnotImportant = "Mark as not important";

		/// <summary>
		/// Adds the panel's two stylesheets on top of whatever the base list already requests.
		/// </summary>
		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> res = base.HeadElements();
			res.Add(new OzHtmlHead_CSS("EnvelopeDeliveryTaskDetails.css"));
			res.Add(new OzHtmlHead_CSS("EnvelopeDeliveryTaskDetailsPreviewFull.css"));
			return res;
		}

		public OzGPC_EnvelopeDeliveryTaskDetails(OzMessageDeliveryTask task)
		{
			Orientation = OzListItemType.Vertical;
			_task = task;
			InitCSS();
			
			_containerTitle = new OzGPC_Container(createHeader());
			Add(_containerTitle);

			// The tab builders read task.Message without checking it, so they rely on this guard;
			// without a message the panel shows only the header.
			if (_task != null && _task.Message != null)
			{
				_containerBody = new OzGPC_Container(CreateTabControl(_task));
				// Flex 1 lets the body take the space left under the header.
				_containerBody.CSS.Box.Flex = "1";
				_containerBody.CSSUpdate();
				Add(_containerBody, "100%", "100%");
			}
		}

		private void InitCSS()
		{
			CSS.Box.Flex = "1";
			CSS.Box.Height = "100%";
			CSSUpdate();
		}

		private OzGPC createHeader()
		{
			OzGPC_List header = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
			header.AddClass("MessagePreviewHeader");
			
			// Must run before markButton.Add below, which adds the _markAsImportant field this
			// call sets.
			createMark();

			OzGPC_List functionButtons = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0.5em" };
			functionButtons.CSS.Box.AlignItems = BoxAlignItems.Center;
			functionButtons.CSS.Box.MarginLeft = "auto";
			functionButtons.CSSUpdate();

			OzItemManager gpcManager = _task.M.GetItemManager() as OzItemManager;
			// The as-cast yields null when the default manager is not a queue, and later code
			// treats that as "no queue".
			_queue = gpcManager.GetDefaultItemManagerWithType<OzMessageDeliveryTask>() as OzQueue;
			if (_queue != null)
			{
				var combobox = new OzGPC_MoveToQueueCombobox_InPreview(_task, _queue);
				combobox.Combo.CSS.Background.Color = OzColor.White;
				combobox.Combo.CSSUpdate();
				var moveTo = new OzGPC_Label("Move to:");
				moveTo.CSS.Color.Color = OzColor.White;
				moveTo.CSS.Box.MarginRight = "40px";
				moveTo.CSSUpdate();
				functionButtons.Add(moveTo);
				functionButtons.Add(combobox);
			}

			_deleteButton = new OzGPC_Button("Delete");
			_deleteButton.JS.OnClick += Delete_OnClick;
			functionButtons.Add(_deleteButton);

			OzGPC_List markButton = new OzGPC_List();
			markButton.Orientation = OzListItemType.Horizontal;
			markButton.ItemDistance = "5px";
			markButton.Class += " NGEnvelopeFunctionLabel";
			markButton.Add(_markAsImportant);

			// Sets _close, which AddItems places at the end of the header.
			createCloseButton();

			OzGPC_Label title = new OzGPC_Label("Message details", "26px");
			title.HideIfScreenSmall = true;
			title.CSS.Box.Margin = "auto 15px auto 5px";
			title.CSSUpdate();

			// Items appear in this order; functionButtons is pushed to the right by its auto left
			// margin, which leaves _close after it.
			header.AddItems(title, markButton, functionButtons, _close);
			return header;
		}

		private void createMark()
		{
			string markToString = _task.Message != null && _task.Message.IsHighlighted ? MarkasnotImportant : MarkasImportant;
			_markAsImportant = new OzGPC_Label(markToString);
			_markAsImportant.AddClass("MarkAsImportent");
			_markAsImportant.JS.Script.InitScript(OzScriptType.OnClick);
			// Stops the click from also reaching the elements that contain the label.
			_markAsImportant.JS.Script.OnClick.Function.IsStopPropagation = true;
			_markAsImportant.JS.OnClick += MarkAsImportant_OnClick;
		}

		private void createCloseButton()
		{
			_close = new OzGPC_Label("×");
			_close.AddClass("MessagePreviewHeaderClose");
			// Closing is done entirely on the client through clientAction; no server handler is
			// attached.
			_close.JS.Script.InitScript(OzScriptType.OnClick, "clientAction('taskviewer','TaskClose=true');");
		}

		/// <summary>
		/// Deleting twice removes the task for good: the first click moves it into the queue
		/// manager's Deleted queue, and a click while it is already there removes it from that
		/// queue.
		/// </summary>
		private void Delete_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			if (_queue == null)
				return;

			if (_queue.QType == OzQType.Deleted)
			{
				_queue.Remove(_task);
				return;
			}

			_queue.Move(_queue.Qm.Deleted, _task);
		}

		private void MarkAsImportant_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			if (_task.Message == null)
				return;

			// The flag is flipped first, then saved through the default delivery-task manager if
			// there is one; the label text follows the new state either way.
			_task.Message.IsHighlighted = !_task.Message.IsHighlighted;
			OzItemManager<OzMessageDeliveryTask> im = (_task.M.GetItemManager() as OzItemManager).GetDefaultItemManagerWithType<OzMessageDeliveryTask>();

			if (im != null)
			{
				im.UpdateItem(_task);
			}

			if (_task.Message.IsHighlighted)
			{
				_markAsImportant.Text = MarkasnotImportant;
			}
			else
			{
				_markAsImportant.Text = MarkasImportant;
			}

			// Refresh sends the changed text to the page.
			_markAsImportant.Refresh();
		}

		private OzGPC_Table messageTable(OzMessageDeliveryTask task)
		{
			// Full height lets the last row, and the message body inside it, stretch.
			OzGPC_Table messageTable = new OzGPC_Table() { CSS = { Box = { Height = "100%" } } };
			messageTable.CSSUpdate();
			messageTable.Class = "EnvelopeDeliveryTable";
			messageTable.AddItem_LabeledLabel("Created:", task.Message.CreateDate.ToString());
			messageTable.AddRow();
			messageTable.AddItem_LabeledLabel("From:", task.Message.FromAddress);
			messageTable.AddRow();
			messageTable.AddItem_LabeledLabel("To:", task.Message.ToAddress);
			// The third AddRow returns the row that holds the body; giving it 100% height lets the
			// read-only text area fill the rest of the table.
			OzGPC_TableRow row = messageTable.AddRow();
			row.CSS.Box.Height = "100%";
			row.CSSUpdate();

			OzGPC_TextAreaReadyonly messageBody = new OzGPC_TextAreaReadyonly();
			messageBody.Value = task.ContentAsString;
			messageBody.CSS.Text.FontSize = "14px";
			messageBody.CSS.Box.Width = "100%";
			messageBody.CSS.Box.Height = "100%";
			messageBody.CSS.Box.MinWidth = "100%";
			messageBody.CSS.Box.MaxWidth = "100%";
			messageBody.CSS.Text.FontWeight = OzFontWeight.Normal;
			messageBody.CSS.Basic.Resize = BasicUIResize.None;
			messageBody.CSSUpdate();

			OzGPC_TableData td = messageTable.AddItem(messageBody, "auto", "auto");
			// Spanning two columns lets the body cover both the label column and the value column.
			td.Colspan = 2;
			td.CSS.Box.PaddingRight = "0px";
			td.CSSUpdate();

			return messageTable;
		}

		private OzGPC_Table advanceTable(OzMessageDeliveryTask task)
		{
			OzGPC_Table advanceTable = new OzGPC_Table();
			advanceTable.Class = "EnvelopeDeliveryTable";
			advanceTable.AddItem_LabeledLabel("ID:", task.Message.ID);
			advanceTable.AddRow();
			advanceTable.AddItem_LabeledLabel("From connection:", task.Message.FromConnection);
			advanceTable.AddRow();
			advanceTable.AddItem_LabeledLabel("To connection:", task.Message.ToConnection);
			advanceTable.AddRow();
			advanceTable.AddItem_LabeledLabel("Valid until:", task.Message.ValidUntil.ToString());
			advanceTable.AddRow();
			advanceTable.AddItem_LabeledLabel("Scheduled to send:", task.Message.TimeToSend.ToString());
			advanceTable.AddRow();

			// With no submit report a single placeholder row is shown; otherwise a header row is
			// followed by three indented rows for status, date and reference.
			if (task.Message.SubmitReport == null)
			{
				advanceTable.AddItem_LabeledLabel("Submit report:", "Not yet submitted");
				advanceTable.AddRow();
			}
			else
			{
				advanceTable.AddItem_LabeledLabel("Submit report:", "");
				advanceTable.AddRow();
				advanceTable.AddItem_LabeledLabel(" - Status:", task.Message.SubmitReport.SubmitStatus.ToString());
				advanceTable.AddRow();
				advanceTable.AddItem_LabeledLabel(" - Date:", task.Message.SubmitReport.SubmitResultDate.ToString());
				advanceTable.AddRow();
				advanceTable.AddItem_LabeledLabel(" - Reference:", task.Message.SubmitReport.SubmitReference);
				advanceTable.AddRow();
			}

			// Only the first delivery report is shown. For example, with three reports only
			// reportList[0] appears, and nothing is added for an empty list or a null first entry.
			List<OzDeliveryReport> reportList = task.Message.GetDeliveryReportListCopy();
			if (reportList.Count > 0)
			{
				OzDeliveryReport report = reportList[0];
				if (report != null)
				{
					advanceTable.AddItem_LabeledLabel("Delivery report:", "");
					advanceTable.AddRow();
					advanceTable.AddItem_LabeledLabel(" - Status:", report.DeliveryStatus.ToString());
					advanceTable.AddRow();
					advanceTable.AddItem_LabeledLabel(" - Date:", report.DeliveryDate.ToString());
				}
			}
			
			return advanceTable;
		}

		/// <summary>
		/// Tabs appear in the order Message, Delivery history, Tags (only when the message has
		/// tags) and Advanced.
		/// </summary>
		private OzGPC_TabControl CreateTabControl(OzMessageDeliveryTask task)
		{
			OzGPC_TabControl tabControl = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Topline, OzContentStoreMode.ClientSide);
			tabControl.CSS.Box.Height = "100%";
			tabControl.CSSUpdate();
			tabControl.Model.Bottom.CSS.Box.Flex = "1 0 0";
			tabControl.Model.Bottom.CSSUpdate();

			AddTabItem(tabControl, "Message", messageTable(task));
			// The delivery history copy is rendered as HTML, not as plain text.
			OzGPC_Label deliveryHistory = new OzGPC_Label(task.Message.GetDeliveryHistoryCopy().ToHTMLString(), OzGPC_Label.ContentMode.HTML);
			deliveryHistory.CSS.Box.Height = "100%";
			deliveryHistory.CSSUpdate();
			AddTabItem(tabControl, "Delivery history", deliveryHistory);

			Dictionary<string, string> tags = task.Message.Tags.GetTagsCopy();

			if (tags.Count > 0)
			{
				OzGPC_Table tagTable = new OzGPC_Table();
				tagTable.Class = "EnvelopeDeliveryTable";
				foreach (KeyValuePair<string, string> item in tags)
				{
					// Each tag becomes a row whose label is the key followed by a colon; for
					// example key "priority" with value "high" gives "priority:" and "high".
					tagTable.AddItem_LabeledLabel($"{item.Key}:", item.Value);
					tagTable.AddRow();
				}

				AddTabItem(tabControl, "Tags", tagTable);
			}

			AddTabItem(tabControl, "Advanced", advanceTable(task));
			return tabControl;
		}

		private void AddTabItem(OzGPC_TabControl tabcontrol, string tabTitle, OzGPC tabContent)
		{
			OzGPC_TabItem tabItem = tabcontrol.AddTab(tabTitle, tabContent);
			tabItem.AddClass("MessagePreviewFullTabItem");
		}

		#region Dispose

		/// <summary>
		/// IsDisposed is checked once without the lock and again inside it, so concurrent callers
		/// run the cleanup only once; base.Dispose runs last.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC)
			{
				if (IsDisposed) return;

				if (_close is not null)
				{
					_close.Dispose();
					_close = null;
				}

				if (_deleteButton is not null)
				{
					if (_deleteButton.JS is not null)
					{
						// Each OnClick handler is removed before its control is disposed, and each
						// field is then set to null.
						_deleteButton.JS.OnClick -= Delete_OnClick;
					}
					_deleteButton.Dispose();
					_deleteButton = null;
				}

				if (_markAsImportant is not null)
				{
					if (_markAsImportant.JS is not null)
					{
						_markAsImportant.JS.OnClick -= MarkAsImportant_OnClick;
					}
					_markAsImportant.Dispose();
					_markAsImportant = null;
				}

				if (_containerTitle is not null)
				{
					_containerTitle.Dispose();
					_containerTitle = null;
				}

				if (_containerBody is not null)
				{
					_containerBody.Dispose();
					_containerBody = null;
				}
				
				base.Dispose();
			}
		}

		#endregion
	}
}
