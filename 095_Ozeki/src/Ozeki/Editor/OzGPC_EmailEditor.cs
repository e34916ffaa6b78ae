/*
 * Builds a web form for composing an email and turns its contents into OzEmailMessageArgs raised
 * through OnSubmit. CreateElements fills the model's slots with rows whose input sits at index 1,
 * and the property setters and AJAX handlers rely on that layout to push values into the page and
 * refresh it. Two dictionaries keyed by control ID hold the state that submit reads: Recipients
 * maps recipient text box IDs to validated addresses, and Attachments maps upload control IDs to
 * saved file paths. Recipient and attachment rows are appended or removed at run time as the user
 * blurs, adds, uploads or deletes, and Submit collects both dictionaries into one message.
 */
using System.Net.Mail;

namespace Ozeki.Editor;

/// <summary>
/// Inputs which are needed to send an email via the SMTP connection.
/// </summary>
[OzA_Model(typeof(OzGPC_EmailEditor_Model), "EmailEditor.html")]
public class OzGPC_EmailEditor : OzGPC
{
    //--------------------------------------------------------------------------
    private Dictionary<string, string> Recipients;
    /// <summary>
    /// Maps each upload control ID to the path its file was saved to; on submit the values become
    /// the attachment list.
    /// </summary>
    private Dictionary<string, string> Attachments;
    /// <summary>
    /// Folder prefix that is joined to file names by plain concatenation, so it needs a trailing
    /// separator; with the default, "report.pdf" becomes "Resources/attachments/report.pdf".
    /// </summary>
    private string _attachmentsPath;

    // dynamically created elements
    private OzGPC_Button _buttonAttachment;
    /// <summary>
    /// Holds only the most recently created extra upload control, as _buttonAttachment does for the
    /// last Delete button; each new one overwrites the field, and Dispose unhooks whatever it holds
    /// at that point.
    /// </summary>
    private OzGPC_FileUpload _nfuAttachment;

    // fields from assigments
    private string _from;
    private string _to;
    private string _subject;
    private string _body;
    private string _signature;

    // Number of recipients
    private int _recipients = 0;

    // statically created elements
    private OzGPC_TextBox _tbOriginator;
    private OzGPC_TextBox _tbRecipient;
    private OzGPC_Button _bAddMore;
    private OzGPC_FileUpload _fuAttachment;
    /// <summary>
    /// These three hold the controls of the most recently created dynamic recipient row; each call
    /// to CreateRecipient overwrites them.
    /// </summary>
    private OzGPC_Button _nbAddMore;
    private OzGPC_TextBox _ntbRecipient;
    private OzGPC_Button _bRemove;
    //--------------------------------------------------------------------------

    public new OzGPC_EmailEditor_Model Model
    {
        get { return base.Model as OzGPC_EmailEditor_Model; }
    }

    /// <summary>
    /// This event is raised when  a message has to be send
    /// </summary>
    public event EventHandler<OzEmailMessageArgs> OnSubmit;

    /// <summary>
    /// Identities the email address from which the email is sent.
    /// </summary>
    public string From
    {
        get { return _from; }
        set
        {
            // Index 0 of the originator row is the label and index 1 is its text box; Refresh
            // pushes the new value to the page.
            _from = value;
            ((OzGPC_TextBox)Model.Originator[1]).Value = value;
            Model.Originator.Refresh();
        }
    }

    /// <summary>
    /// Identifies the email address which receive the email.
    /// </summary>
    public string To
    {
        get { return _to; }
        set
        {
            _to = value;
            // Each assignment goes through AddRecipients, so a new address adds a row instead of
            // replacing the earlier recipient, while _to keeps only the last value assigned.
            AddRecipients(value);
        }
    }

    /// <summary>
    /// Subject of the email.
    /// </summary>
    public string Subject
    {
        get { return _subject; }
        set
        {
            // Same row layout as From: label at index 0, text box at index 1.
            _subject = value;
            ((OzGPC_TextBox)Model.Subject[1]).Value = value;
            Model.Subject.Refresh();
        }
    }


    /// <summary>
    /// Body of the email.
    /// </summary>
    public string Body
    {
        get { return _body; }
        set
        {
            // The Body and Signature rows hold a text area at index 1 instead of a text box, hence
            // the different cast.
            _body = value;
            ((OzGPC_TextArea)Model.Body[1]).Value = value;
            Model.Body.Refresh();
        }
    }


    /// <summary>
    /// Signature of the email.
    /// </summary>
    public string Signature
    {
        get { return _signature; }
        set
        {
            _signature = value;
            ((OzGPC_TextArea)Model.Signature[1]).Value = value;
            Model.Signature.Refresh();
        }
    }


    /// <summary>
    /// Initializes a new instance of the  OzGPC_EmailEditor class.
    /// </summary>
    public OzGPC_EmailEditor(string attachmentSavePath = "Resources/attachments/")
    {
        Recipients = new Dictionary<string, string>();
        Attachments = new Dictionary<string, string>();
        _attachmentsPath = attachmentSavePath;

        // The elements are built in the constructor, so the model slots are filled before any
        // property setter indexes into them.
        CreateElements();
    }

    private bool IsValidEmailAddress(string emailAddress)
    {
        return OzValidator_EmailAddress.IsValidEmailAddress(emailAddress);
    }


    //=========================================
    // Helper functions.
    //=========================================

    /// <summary>
    /// Checks the Originator field.
    /// </summary>
    private void Originator_OnBlur(object sender, OzAjaxUpdateArgs e)
    {
        OzGPC_TextBox originator = sender as OzGPC_TextBox;
        // Cleared first, so an invalid or empty entry leaves no earlier sender behind.
        _from = string.Empty;
        if (IsValidEmailAddress(originator.Value))
        {
            _from = originator.Value;
        }
    }

    /// <summary>
    /// Call the AddMoreRecipient event, when event was raised by a recipient filed.
    /// This function can use when a recipient has filled in BUT another recipient has
    /// not been created. Thus the second time the AddMore button has not be clicked but 
    /// the BrecipientChanged() event is raised.
    /// </summary>
    private void Recipient_OnBlur(object sender, OzAjaxUpdateArgs e)
    {
        // The typed text is read from the request parameters, not from the box's Value.
        string emailAddress = e.RequestParameters["Text"];
        string textBoxId = (sender as OzGPC_TextBox).ID;
        AddMoreRecipient(emailAddress, textBoxId);
    }

    /// <summary>
    /// Calls the OnSubmit event with the message body followed by the signature.
    /// </summary>
    private void BSubmit_OnClick(object sender, OzAjaxUpdateArgs e)
    {
        // The body and signature are the values last assigned through their properties, separated
        // by a blank line; for example, "Hi" and "Regards" give "Hi\n\nRegards".
        string sendableMessage = _body + "\n\n" + _signature;
        CallOnSubmit(sendableMessage);
    }

    /// <summary>
    /// Adds more inputs for attachments after a file was selected.
    /// </summary>
    private void FuAttachment_OnFileUploaded(object sender, FileUploadEventArgs e)
    {
        OzGPC_FileUpload fuAttachment = sender as OzGPC_FileUpload;
        string fileName = e.RequestParameters["filename"];
        // Names that carry a directory part are rejected before they are joined to the save
        // folder.
        if (!IsPlainFileName(fileName))
        {
            OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.ERROR,
                "Error occured in OzGPC_EmailEditor in FuAttachment_OnFileUploaded. Reason: invalid attachment file name.");
            return;
        }
        string AttachmentSavePath = _attachmentsPath;
        AttachmentSavePath += fileName;
        // A second upload from the same control replaces the earlier entry.
        Attachments[fuAttachment.ID] = AttachmentSavePath;

        // Finds the row that holds the control that fired and appends a Delete button to it, so
        // the row becomes label, upload, Delete; AttachmentDelete_OnClick reads that button at
        // index 2.
        foreach (OzGPC child in Model.Attachments.ItemsCopy)
        {
            var childAsList = (child as OzGPC_List);
            if (childAsList[1].ID == fuAttachment.ID)
            {
                _buttonAttachment = new OzGPC_Button("Delete");
                _buttonAttachment.JS.OnClick += AttachmentDelete_OnClick;
                childAsList.Add(_buttonAttachment);
                childAsList.Refresh();
            }
        }

        #region ADD NEW ATTACHMENT

        // Appends a fresh row so another file can be picked; its upload control reuses this
        // handler, so each upload offers a further row.
        OzGPC_List lAttachment = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        OzGPC_Label lbAttachment = new OzGPC_Label("Attachment:");
        _nfuAttachment = new OzGPC_FileUpload("attachment", _attachmentsPath);
        _nfuAttachment.OnFileUploaded += FuAttachment_OnFileUploaded;

        lAttachment.Add(lbAttachment);
        lAttachment.Add(_nfuAttachment);

        Model.Attachments.Add(lAttachment);
        Model.Attachments.Refresh();

        #endregion
    }

    /// <summary>
    /// Checks that the file name has no directory part, so it stays in the attachments folder.
    /// </summary>
    private static bool IsPlainFileName(string fileName)
    {
        // A null or empty name counts as plain and is accepted.
        if (string.IsNullOrEmpty(fileName))
        {
            return true;
        }
        // "../x.txt" fails the first test because GetFileName yields "x.txt". "a\\b.txt" can pass
        // GetFileName on systems that do not treat the backslash as a separator, so the explicit
        // character check rejects it.
        return fileName == Path.GetFileName(fileName)
            && fileName.IndexOfAny(new[] { '/', '\\' }) < 0
            && fileName != "."
            && fileName != "..";
    }

    /// <summary>
    /// Deletes an attachment input element.
    /// </summary>
    private void AttachmentDelete_OnClick(object sender, OzAjaxUpdateArgs e)
    {
        // The button ID is taken from the request, not from sender.
        string senderButtonId = e.RequestParameters["id"];
        foreach (OzGPC child in Model.Attachments.ItemsCopy)
        {
            OzGPC_List childAsList = child as OzGPC_List;

            string fileUploadId = childAsList[1].ID;
            string buttonId = childAsList[2].ID;

            // Removal also needs a saved entry for that row's upload control, so only rows whose
            // file was recorded can be deleted.
            if ((senderButtonId == buttonId) && (Attachments.ContainsKey(fileUploadId)))
            {
                Model.Attachments.Remove(child, true);
                Model.Attachments.Refresh();

                Attachments.Remove(fileUploadId);

                // Only the first matching row is removed.
                return;
            }
        }
    }


    //-------------------------------------------------------------------------
    /// <summary>
    /// Adds more inputs if it is necessary to capabilities for receive email.
    /// </summary>
    private void AddMoreRecipient_OnClick(object sender, OzAjaxUpdateArgs e)
    {
        string textBoxId = string.Empty;

        // Adds an empty row; nothing is stored in Recipients until that box's blur handler
        // receives a valid address.
        CreateRecipient(out textBoxId);
    }

    /// <summary>
    /// Removes a given recipient.
    /// </summary>
    private void RemoveRecipient_OnClick(object sender, OzAjaxUpdateArgs e)
    {
        OzGPC_Button senderButton = sender as OzGPC_Button;
        string senderButtonId = senderButton.ID;

        // Searches a copy of the rows for the one whose Remove button, at index 3, is the sender.
        // The initial row holds only a label, a text box and an Add button, so its fourth slot is
        // checked for null first.
        OzGPC_List listToRemove = Model.Recipients.ItemsCopy.Find(item =>
        {
            OzGPC_List item_list = item as OzGPC_List;
            if (item_list[3] == null)
            {
                return false;
            }
            if (item_list[3].ID == senderButtonId)
            {
                return true;
            }
            return false;
        }) as OzGPC_List;


        // Drops the address stored under this row's text box before the row leaves the page.
        OzGPC_TextBox recipient = listToRemove[1] as OzGPC_TextBox;
        Recipients.Remove(recipient.ID);

        Model.Recipients.Remove(listToRemove, true);
        Model.Recipients.Refresh();
    }

    /// <summary>
    /// Adds more inputs if it is necessary
    /// </summary>
    private void AddMoreRecipient(string emailAddress, string textBoxId = "")
    {
        //The generated initial recipient textbox = Model.Recipients[0].
        OzGPC_TextBox textbox = ((Model.Recipients[0] as OzGPC_List)[1] as OzGPC_TextBox);
        // _recipients changes only here, from 0 to 1 on the first fill of the initial box; after
        // that every call, including a blur on the initial box, takes the else branch.
        if (_recipients == 0 && (string.IsNullOrEmpty(textBoxId) || textBoxId == textbox.ID))
        {
            // The first call without a box ID, or for the initial box, fills the static initial
            // text box and stores the address only if it is valid.
            textBoxId = textbox.ID;
            textbox.Value = emailAddress;
            if (IsValidEmailAddress(emailAddress))
            {
                // The box shows whatever was passed, but only a valid address is stored.
                Recipients.Add(textBoxId, emailAddress);
            }
            _recipients++;
        }
        else
        {
            //The textbox was dynamically generated.
            if (string.IsNullOrEmpty(textBoxId) && !ContainRecipient(emailAddress))
            {
                CreateRecipient(out textBoxId, emailAddress);

                if (IsValidEmailAddress(emailAddress))
                {
                    Recipients.Add(textBoxId, emailAddress);
                }
            }
            else
            {
                // With a box ID from a blur, this finds that row and replaces its stored address:
                // the old entry is removed and the new one is added only if it is valid. If the
                // address is already stored under any box, including this one, the entry stays as
                // it was.
                foreach (OzGPC recipientItem in Model.Recipients.ItemsCopy)
                {
                    string recipientId = (recipientItem as OzGPC_List)[1].ID;
                    if (textBoxId == recipientId)
                    {
                        if (!ContainRecipient(emailAddress))
                        {
                            Recipients.Remove(textBoxId);
                            if (!string.IsNullOrEmpty(emailAddress) && IsValidEmailAddress(emailAddress))
                            {
                                Recipients.Add(textBoxId, emailAddress);
                            }
                        }
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check containing the email address, in the receiver list.
    /// </summary>
    private bool ContainRecipient(string emailAddress)
    {
        // Compares values, not keys, so this tests whether any box already holds this exact
        // string; the default string comparison is case-sensitive.
        return Recipients.ContainsValue(emailAddress);
    }

    /// <summary>
    /// Adds more recipients.
    /// </summary>
    /// <param name="recipients"></param>
    public void AddRecipients(params string[] recipients)
    {
        // The addresses pass through AddMoreRecipient in order, so the first one fills the initial
        // box while that box is still unused.
        foreach (var item in recipients)
        {
            AddMoreRecipient(item);
        }
    }

    /// <summary>
    /// Hides the OStime::EmailGPC Originator area of from. If this function was called the input for From disappears.
    /// </summary>
    public void HideOriginator()
    {
        // Hides each element of the originator row, label and text box alike, and refreshes each
        // one.
        foreach (OzGPC item in Model.Originator.ItemsCopy)
        {
            item.Visibility = OzVisibility.Hidden;
            item.Refresh();
        }
    }

    /// <summary>
    /// Creates the email arguments from the recipients, attachments and the given message.
    /// </summary>
    private OzEmailMessageArgs CreateEmail(string message)
    {
        try
        {
            List<string> recipients = new List<string>();
            List<string> attachments = new List<string>();

            foreach (KeyValuePair<string, string> item in Recipients)
            {
                recipients.Add(item.Value);
            }

            foreach (KeyValuePair<string, string> item in Attachments)
            {
                attachments.Add(item.Value);
            }

            // Subject is the value last assigned through its property.
            OzEmailMessage email = new OzEmailMessage(Subject, message, attachments);

            List<MailAddress> r = new List<MailAddress>();
            foreach (var item in recipients)
            {
                // MailAddress throws FormatException for a malformed string; the catch logs it and
                // the method returns null.
                r.Add(new MailAddress(item));
            }

            return new OzEmailMessageArgs(email, r, "");
        }
        catch (Exception exception)
        {
            OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.ERROR,
                "Error occured in OzGPC_EmailEditor in CreateEmail. Reason: " + exception.Message);
        }
        return null;
    }

    /// <summary>
    /// Raises OnSubmit with the created email. Errors are logged.
    /// </summary>
    private void CallOnSubmit(string sendableMessage)
    {
        try
        {
            OzEmailMessageArgs args = CreateEmail(sendableMessage);
            // A null result means CreateEmail already logged the failure, so nothing is raised.
            if (args == null)
            {
                return;
            }
            OnSubmit(this, args);
        }
        catch (Exception exception)
        {
            OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.ERROR,
                "Could not perform event OnSubmit in OzGPC_EmailEditor." +
                " Reason: " + exception.Message);
        }
    }


    public override void Dispose()
    {
        // Checked outside the lock for a cheap early return, and again inside it because another
        // thread may finish disposing between the two checks.
        if (IsDisposed)
        {
            return;
        }

        lock (SYNC)
        {
            if (IsDisposed)
            {
                return;
            }

            // Each handler is detached before its control is disposed, and the field is set to
            // null.
            if (_buttonAttachment != null)
            {
                _buttonAttachment.JS.OnClick -= AttachmentDelete_OnClick;

                _buttonAttachment.Dispose();
                _buttonAttachment = null;
            }

            if (_nfuAttachment != null)
            {
                _nfuAttachment.OnFileUploaded -= FuAttachment_OnFileUploaded;

                _nfuAttachment.Dispose();
                _nfuAttachment = null;
            }

            if (_fuAttachment != null)
            {
                _fuAttachment.OnFileUploaded -= FuAttachment_OnFileUploaded;

                _fuAttachment.Dispose();
                _fuAttachment = null;
            }

            if (_tbOriginator != null)
            {
                _tbOriginator.JS.OnBlur -= Originator_OnBlur;

                _tbOriginator.Dispose();
                _tbOriginator = null;
            }

            if (_tbRecipient != null)
            {
                _tbRecipient.JS.OnBlur -= Recipient_OnBlur;

                _tbRecipient.Dispose();
                _tbRecipient = null;
            }

            if (_bAddMore != null)
            {
                _bAddMore.JS.OnClick -= AddMoreRecipient_OnClick;

                _bAddMore.Dispose();
                _bAddMore = null;
            }

            if (_nbAddMore != null)
            {
                _nbAddMore.JS.OnClick -= AddMoreRecipient_OnClick;

                _nbAddMore.Dispose();
                _nbAddMore = null;
            }

            if (_bRemove != null)
            {
                _bRemove.JS.OnClick -= RemoveRecipient_OnClick;

                _bRemove.Dispose();
                _bRemove = null;
            }

            if (_ntbRecipient != null)
            {
                _ntbRecipient.JS.OnBlur -= Recipient_OnBlur;

                _ntbRecipient.Dispose();
                _ntbRecipient = null;
            }

            // Base disposal runs last, still inside the lock.
            base.Dispose();
        }
    }

    /// <summary>
    /// Every row built here is a horizontal list with the label first and the input at index 1, the
    /// position that the setters and handlers cast. Recipients and Attachments wrap their first row
    /// in a vertical list so later rows can be appended below it.
    /// </summary>
    private void CreateElements()
    {
        //Originator List
        OzGPC_List lOriginator = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        lOriginator.CSS.Box.PaddingBottom = "15px";
        lOriginator.CSSUpdate();
        OzGPC_Label lbOriginator = new OzGPC_Label("Originator:");
        _tbOriginator = new OzGPC_TextBox("originator", "", "");
        _tbOriginator.JS.OnBlur += Originator_OnBlur;
        _tbOriginator.CSS.Box.MarginLeft = "10px";
        _tbOriginator.CSSUpdate();
        lOriginator.Add(lbOriginator);
        lOriginator.Add(_tbOriginator);


        //Recipient List
        OzGPC_List lRecipient = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };

        OzGPC_Label lbRecipient = new OzGPC_Label("Recipient:");
        _tbRecipient = new OzGPC_TextBox("recipient", "", "");
        _tbRecipient.JS.OnBlur += Recipient_OnBlur;
        _tbRecipient.CSS.Box.MarginLeft = "15px";
        _tbRecipient.CSSUpdate();
        _bAddMore = new OzGPC_Button("Add");
        _bAddMore.JS.OnClick += AddMoreRecipient_OnClick;
        lRecipient.Add(lbRecipient);
        lRecipient.Add(_tbRecipient);
        // The initial recipient row is label, text box, Add; dynamic rows add a Remove button at
        // index 3.
        lRecipient.Add(_bAddMore);

        OzGPC_List lRecipient_S = new OzGPC_List()
        {
            Orientation = OzListItemType.Vertical
        };
        lRecipient_S.Add(lRecipient);


        //Subject List
        OzGPC_List lSubject = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        lSubject.CSS.Box.PaddingTop = "15px";

        lSubject.CSS.Box.PaddingBottom = "15px";
        lSubject.CSSUpdate();

        OzGPC_Label lbSubject = new OzGPC_Label("Subject:");
        OzGPC_TextBox tbSubject = new OzGPC_TextBox("subject", "", "");
        tbSubject.CSS.Box.MarginLeft = "26px";
        tbSubject.CSS.Box.Width = "506px";
        tbSubject.CSS.Box.Height = "25px";
        tbSubject.CSSUpdate();

        lSubject.Add(lbSubject);
        lSubject.Add(tbSubject);


        //Body List
        OzGPC_List lBody = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        lBody.CSS.Box.PaddingBottom = "15px";
        lBody.CSSUpdate();
        OzGPC_Label lbBody = new OzGPC_Label("Message:");
        OzGPC_TextArea taBody = new OzGPC_TextArea("message", "", "", 20, 40);
        taBody.CSS.Box.Width = "500px";
        taBody.CSS.Box.MarginLeft = "18px";
        taBody.CSSUpdate();
        lBody.Add(lbBody);
        lBody.Add(taBody);


        //Signature List
        OzGPC_List lSignature = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        lSignature.CSS.Box.PaddingBottom = "15px";
        lSignature.CSSUpdate();
        OzGPC_Label lbSignature = new OzGPC_Label("Signature:");
        OzGPC_TextArea taSignature = new OzGPC_TextArea("signature", "", "", 5, 40);
        taSignature.CSS.Box.Width = "500px";
        taSignature.CSS.Box.MarginLeft = "14px";
        taSignature.CSSUpdate();
        lSignature.Add(lbSignature);
        lSignature.Add(taSignature);


        //Attachment List
        OzGPC_List lAttachment = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        OzGPC_Label lbAttachment = new OzGPC_Label("Attachment:");
        _fuAttachment = new OzGPC_FileUpload("attachment", _attachmentsPath);
        _fuAttachment.CSS.Box.MarginLeft = "1px";
        _fuAttachment.CSSUpdate();
        _fuAttachment.OnFileUploaded += FuAttachment_OnFileUploaded;
        lAttachment.Add(lbAttachment);
        lAttachment.Add(_fuAttachment);

        OzGPC_List lAttachment_S = new OzGPC_List()
        {
            Orientation = OzListItemType.Vertical
        };
        lAttachment_S.Add(lAttachment);


        //SUBMIT BUTTON
        OzGPC_Button bSubmit = new OzGPC_Button("Submit");
        bSubmit.CSS.Box.MarginTop = "15px";
        bSubmit.CSS.Box.MarginLeft = "87px";
        bSubmit.CSSUpdate();
        bSubmit.JS.OnClick += BSubmit_OnClick;


        //Set the list.
        Model.Originator = lOriginator;
        // Assigning the slots hands the built rows to the model that IndexChildren walks.
        Model.Recipients = lRecipient_S;
        Model.Subject = lSubject;
        Model.Body = lBody;
        Model.Signature = lSignature;
        Model.Attachments = lAttachment_S;
        Model.Submit = bSubmit;
    }
    
    /// <summary>
    /// Appends a recipient row prefilled with emailAddress and returns its box ID through
    /// textBoxId; it stores nothing in Recipients, so callers do that after validating the address.
    /// </summary>
    private void CreateRecipient(out string textBoxId, string emailAddress = "")
    {
        OzGPC_List lRecipient = new OzGPC_List()
        {
            Orientation = OzListItemType.Horizontal
        };
        OzGPC_Label lbRecipient = new OzGPC_Label("Recipient:");
        _ntbRecipient = new OzGPC_TextBox("recipient", "", "");
        _ntbRecipient.JS.OnBlur += Recipient_OnBlur;
        _ntbRecipient.Value = emailAddress;
        _ntbRecipient.CSS.Box.MarginLeft = "15px";
        _ntbRecipient.CSSUpdate();
        _nbAddMore = new OzGPC_Button("Add");
        _nbAddMore.JS.OnClick += AddMoreRecipient_OnClick;
        _bRemove = new OzGPC_Button("Remove");
        _bRemove.JS.OnClick += RemoveRecipient_OnClick;
        lRecipient.Add(lbRecipient);
        lRecipient.Add(_ntbRecipient);
        lRecipient.Add(_nbAddMore);
        lRecipient.Add(_bRemove);
        textBoxId = _ntbRecipient.ID;

        Model.Recipients.Add(lRecipient);
        Model.Recipients.Refresh();
    }
}
