/*
 * Page for sending a quick e-mail to a list of recipients through a bulk dialer job. The
 * constructor builds a form holding a four-row table (recipients with attachments, template
 * picker, subject, body) and a Send button. Choosing a template fills the subject, body and
 * attachments. On submit the recipients become an address book, the typed message is stored as
 * content, and an e-mail connection is chosen. If all three exist, a dialer job is registered and
 * started and the browser goes to the job's details page. Each failing step shows a warning and
 * writes it to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class Page_QuickSend_Email : OzGPC_List
	{
		private OzGPC_TextBox _subjectBox;
		private OzGPC_CodeContentEditor _body;
		private OzGPC_AttachmentUpload _attachment;
		private OzGPC_AddressListEditor _recipients;

		private OzGPC_ComboBox4GlobalItemManager<OzContent> combo;
		private OzGPC_Submit submit;

		/// <summary>
		/// Returns null after a warning for an empty recipient list, or when no recipient produces
		/// a contact; otherwise returns an existing book or a newly stored private book.
		/// </summary>
		private OzAddressBook createAddressBook(OzHttpRequestParams r, List<string> recipients)
		{
			if (recipients.Count == 0)
			{
				this.logAndDisplayWarning("Could not send e-mail message. The recipient address is empty.");
				return null;
			}
			OzAddressBook soloaddressbook;
			// A single recipient that exactly names one existing address book reuses that book
			// instead of copying its contacts.
			if (this.soloAddressBook(recipients, out soloaddressbook))
			{
				return soloaddressbook;
			}
			OzAddressBook_Standard newaddressbook = new OzAddressBook_Standard();
			// A timestamped name keeps each generated book separate; the book is private and owned
			// by the sender's user ID.
			newaddressbook.Name = "Contacts_" + OzDateTime.NowStringAsFileName;
			newaddressbook.Owner = r.Session.UserID;
			newaddressbook.Private = true;
			this.addContactsToAddressbook(newaddressbook, recipients);
			if (newaddressbook.Count == 0)
			{
				this.logAndDisplayWarning("Could not send e-mail message. There are no valid e-mails in the recipient list.");
				return null;
			}
			// Stored only after the count check, so empty books are never added to the manager.
			OzAddressbookManager.Instance.Add(newaddressbook);
			return newaddressbook;
		}

		private bool soloAddressBook(List<string> recipients, out OzAddressBook book)
		{
			book = null;
			if (recipients.Count != 1)
			{
				return false;
			}
			string abookCandidate = recipients[0];
			List<OzAddressBook> abooks = OzAddressbookManager.Instance.Select().Where(x => x.Name == abookCandidate).Query();
			// Exactly one match is required; zero or several books with that name fall back to
			// building a new book.
			if (abooks.Count == 1)
			{
				book = abooks[0];
				return true;
			}
			return false;
		}

		private OzAddressBook addContactsToAddressbook(OzAddressBook newaddressbook, List<string> recipients)
		{
			List<OzAddressBook> addressbooks = OzAddressbookManager.Instance.Select().Where(x => recipients.Any(y => (y == x.Name))).Query();
			foreach (OzAddressBook ab in addressbooks)
			{
				foreach (OzContact contact in ab.Select().Query())
				{
					newaddressbook.Add(contact);
				}
			}
			List<string> emails = new List<string>();
			foreach (string item in recipients)
			{
				if (!addressbooks.Any(x => x.Name == item))
				{
					emails.Add(item);
				}
			}
			foreach (string email in emails)
			{
				if (OzValidator_EmailAddress.IsValidEmailAddress(email))
				{
					OzContact anonymusContact = new OzContact();
					anonymusContact.Email = email;
					anonymusContact.Name = "Anonymus";
					newaddressbook.Add(anonymusContact);
				}
			}
			return newaddressbook;
		}

		private OzDialerJob createDialerJob(OzAddressBook addressBook, OzContent content, OzC connection)
		{
			OzDialerJob job = new OzDialerJob();
			// Binds the job to the app's dialer job manager before its fields are set and before
			// it is added and started.
			job.M.SetItemManager(FenreRaBulkMessenger.Instance.DialerJobManager);
			job.Job.AddressBook = addressBook;
			job.Job.ContentToDeliver = content;
			job.Job.ConnectionDevice = connection;
			return job;
		}

		private OzEmailMessage createEmailMessage()
		{
			OzEmailMessage email = new OzEmailMessage();
			// The message is tied to the content manager and added to it straight away, so it is
			// stored even if the send is abandoned later.
			email.M.SetItemManager(OzContentManager.Instance);
			email.Subject = _subjectBox.Value;
			email.MessageText = _body.Value;
			email.Attachments = _attachment.AbsPaths;
			// Name is the subject passed with a limit of 40 to GetFrontWithDots, followed by the
			// current time string.
			email.Name = CyneTraStrings.GetFrontWithDots(_subjectBox.Value, 40) + " " + OzDateTime.NowString;
			OzContentManager.Instance.Add(email);
			return email;
		}

		private OzGPC_TableRow createRow_1_ToAndAttachments()
		{
			OzGPC_TableRow row = new OzGPC_TableRow();
			OzGPC c1 = row.AddTableData(createToLabel());
			c1.CSS.Box.Width = "80px";
			c1.CSS.Box.VerticalAlign = BoxVerticalAlign.Middle;
			c1.CSSUpdate();
			row.AddTableData(createRecipients());
			OzGPC_TableData c3_4 = row.AddTableData(createAttachmentContainer());
			c3_4.CSS.Box.VerticalAlign = BoxVerticalAlign.Middle;
			c3_4.CSS.Box.Width = "30%";
			c3_4.CSSUpdate();
			// Spans three rows, so the attachment box sits beside the To, Template and Subject
			// rows.
			c3_4.Rowspan = 3;
			return row;
		}

		private OzGPC_TableRow createRow_2_Template()
		{
			OzGPC_TableRow row = new OzGPC_TableRow();

			OzGPC_Label l_templte = new OzGPC_Label("Template:");
			l_templte.CSS.Text.FontWeight = OzFontWeight.Bold;
			l_templte.CSSUpdate();
			OzGPC c1 = row.AddTableData(l_templte);
			c1.CSS.Box.Width = "80px";
			c1.CSSUpdate();
			this.combo = new OzGPC_ComboBox4GlobalItemManager<OzContent>("Email", "Please select a template");
			this.combo.CSS.Box.Width = "100%";
			this.combo.CSSUpdate();
			// Selecting a template triggers Combo_OnInputValueChanged, which fills or clears the
			// fields.
			this.combo.OnInputValueChanged += Combo_OnInputValueChanged;
			row.AddTableData(combo);
			return row;
		}

		private OzGPC_TableRow createRow_3_Subject()
		{
			OzGPC_TableRow row = new OzGPC_TableRow();

			OzGPC_Label l_subject = new OzGPC_Label("Subject:");
			l_subject.CSS.Text.FontWeight = OzFontWeight.Bold;
			l_subject.CSSUpdate();
			_subjectBox = new OzGPC_TextBox();
			_subjectBox.CSS.Box.Width = "100%";
			_subjectBox.CSSUpdate();
			OzGPC c1 = row.AddTableData(l_subject);
			c1.CSS.Box.Width = "80px";
			c1.CSSUpdate();
			row.AddTableData(_subjectBox);

			return row;
		}

		private OzGPC_TableRow createRow_4_Body()
		{
			OzGPC_TableRow row = new OzGPC_TableRow();

			this._body = new OzGPC_CodeContentEditor();
			this._body.CSS.Box.Width = "800px";
			this._body.CSS.Box.MinWidth = "400px";
			this._body.CSS.Box.Height = "400px";
			this._body.CSS.Box.MinHeight = "400px";
			this._body.CSSUpdate();
			OzGPC_List l = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
			l.Add<OzGPC_CodeContentEditor>(this._body);
			OzGPC_TableData c7_8_9 = row.AddTableData(l);
			// Spans the three columns set up by the first row, so the body uses the full table
			// width.
			c7_8_9.Colspan = 3;

			return row;
		}

		private OzGPC createToLabel()
		{
			OzGPC l_to = new OzGPC_Label("To:");
			l_to.CSS.Text.FontWeight = OzFontWeight.Bold;
			l_to.CSSUpdate();
			return l_to;
		}

		private OzGPC createRecipients()
		{
			_recipients = new OzGPC_AddressListEditor("");
			_recipients.CSS.Box.Width = "100%";
			_recipients.CSSUpdate();
			_recipients.Orientation = OzListItemType.Vertical;
			_recipients.Combo.InputBox.CSS.Box.Width = "100%";
			_recipients.Combo.InputBox.CSSUpdate();
			return _recipients;
		}

		private OzGPC createAttachmentContainer()
		{
			_attachment = new OzGPC_AttachmentUpload(OzGPC_AttachmentUpload.OzAttachmentStyle.QuickEmail, true);
			_attachment.CSS.Box.Height = "100%";
			_attachment.CSSUpdate();
			return _attachment;
		}

		/// <summary>
		/// Reads and writes the body editor's name, so it is valid only after the constructor has
		/// created _body.
		/// </summary>
		public string Name { get { return _body.Name; } set { _body.Name = value; } }
		public OzEmailMessage Value { get; set; }

		public Page_QuickSend_Email() : base()
		{
			// The form open and close markers wrap both the table and the Send button, so the
			// button submits the inputs built by the row methods.
			this.CSS.Table.BorderSpacing = "0px 0";
			this.Add_FormOpen();
			OzGPC_Table emailarea = new OzGPC_Table();
			emailarea.CSS.Box.MaxWidth = "800px";
			emailarea.CSSUpdate();
			emailarea.AddRow(createRow_1_ToAndAttachments());
			emailarea.AddRow(createRow_2_Template());
			emailarea.AddRow(createRow_3_Subject());
			emailarea.AddRow(createRow_4_Body());

			base.Add<OzGPC_Table>(emailarea);

			submit = base.Add<OzGPC_Submit>(new OzGPC_Submit("Send"));
			submit.Class = "OzBlueControlButton OzControlButton";
			// Clicking Send runs OzGPC_EmailArea_OnSubmit.
			submit.JS.OnClick += this.OzGPC_EmailArea_OnSubmit;

			this.Add_FormClose();
		}

		/// <summary>
		/// Shows the warning to the user as a dialog and also logs it under the app's log source.
		/// </summary>
		private void logAndDisplayWarning(string errorMsg)
		{
			OzGPC_ListDialog.ShowMessage(this, OzDialogType.Warning, errorMsg);
			OzLogger.Log(FenreRaBulkMessenger.Instance.LogSource, LogLevel.Warning, errorMsg);
		}

		private OzC createConnection()
		{
			// Prefers the default e-mail client connection from the communication settings, then
			// falls back to the first e-mail client connection that exists.
			OzC connection = OzBulkMessengerConfigManager.Instance.Select<OzConf_Communication>("Communication settings").GetDefaultConnection(typeof(OzC_EmailClient));
			if (null == connection)
			{
				connection = OzConnectionManager.Instance.FirstOrDefault(x => x is OzC_EmailClient);
			}
			if (null == connection)
			{
				logAndDisplayWarning("Could not send e-mail message. Please setup an e-mail connection to use.");
			}
			return connection;
		}

		private void OzGPC_EmailArea_OnSubmit(object sender, OzAjaxUpdateArgs e)
		{
			// All three parts are built before the null check, so each failing part shows its own
			// warning.
			OzAddressBook addressbook = createAddressBook(e.Request, _recipients.AddedOptions);
			OzEmailMessage email = createEmailMessage();
			OzC connection = createConnection();
			if ((null == connection) || (null == email) || (null == addressbook))
			{
				// Returns without starting anything; the warnings have already been shown by the
				// helpers.
				return;
			}
			OzDialerJob job = createDialerJob(addressbook, email, connection);
			// The job is added to the manager before Start, so the manager already tracks it when
			// delivery results come back.
			FenreRaBulkMessenger.Instance.DialerJobManager.Add(job);
			job.Start();
			// Redirects to /{encoded app name}/?a={details page name}&{job ID query}, which is the
			// details page registered for OzDialerJob.
			e.Response.NavigateTo("/" + OzHttpUtility.UrlEncode(FenreRaBulkMessenger.Instance.AppName) + "/?a=" + job.EntityDescription.DetailsPageName + "&" + job.IDRequestString());
		}

		private void Combo_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzContent> e)
		{
			// A selected item that is not an e-mail message, or no selection, clears all three
			// fields.
			OzEmailMessage email = e.Item as OzEmailMessage;
			if (null != email)
			{
				this._body.SetValue(email.MessageText);
				this._subjectBox.SetValue(email.Subject);
				this._attachment.SetValue(email.Attachments);
			}
			else
			{
				this._body.SetValue(String.Empty);
				this._subjectBox.SetValue(String.Empty);
				this._attachment.SetValue(null);
			}
			// Refresh sends the new values to the browser; setting the values alone does not
			// update the page.
			this._body.Refresh();
			this._subjectBox.Refresh();
			this._attachment.Refresh();
		}
		
		public override void Dispose()
		{
			// Checked again inside the lock, so two concurrent calls cannot both dispose.
			if (base.IsDisposed) return;
			lock (base.SYNC)
			{
				if (base.IsDisposed) return;
				if (null != this.combo)
				{
					// Handlers are detached before disposal, and fields are nulled so a later call
					// skips them.
					this.combo.OnInputValueChanged -= this.Combo_OnInputValueChanged;
					this.combo.Dispose();
					this.combo = null;
				}
				if (null != this.submit)
				{
					this.submit.JS.OnClick -= this.OzGPC_EmailArea_OnSubmit;
					this.submit.Dispose();
					this.submit = null;
				}
				base.Dispose();
			}
		}
	}
}
