/*
 * Builds a batch SMS page. An uploaded spreadsheet or address book supplies columns, the address
 * bar picks recipients from a column or a typed list, and the composer's send event turns each
 * recipient row into a message. Placeholders written as #Column# and a schedule column are read
 * from the same row index as the recipient, through a column cache that is rebuilt on each send.
 * Loading a data set stores its column headers, which later redisplays of the address bar reuse.
 * Dispose detaches the import, address bar and manager handlers that buildScreenForUser attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

namespace Ozeki
{
    public class Page_SMSMessenger_Batch : OzGPC_List
    {
        /// <summary>
        /// Column values keyed by column name, recreated at the start of each send so that each
        /// column is fetched from the display once per send and then reused for every recipient
        /// row.
        /// </summary>
        private Dictionary<string, List<string>> _cachedKeys;

        private OzC C;

        private OzGPC_SMSBatch_ExcelImport _excelImport;
        private OzGPC_SMSBatch_ExcelDisplaySimple _excelDisplay;
        private OzGPC_SMSBatch_AddressBar _addressBar;
        private OzGPC_SMSBatch_Message _messageComposer;
        private OzItemManager _senderIDManager;
        private OzItemManager _templateManager;
        private OzAddressbookManager _addressbookManager;

        /// <summary>
        /// Headers of the last loaded data set; null until one is loaded. Sender ID changes pass
        /// them back to the address bar so the loaded columns remain selectable.
        /// </summary>
        private string[] columnHeaders = null;

        /// <summary>
        /// Reads every composer setting once, builds one delivery task per recipient that passes
        /// the placeholder and schedule checks, hands the tasks over, stores the sender ID and
        /// resets the page.
        /// </summary>
        private void _messageComposer_OnMessageSend(object sender, OzEventArgs<string> e)
        {
            string messageText = e.Item;

            string senderID = _addressBar.GetSenderID();
            string scheduleCommand = _messageComposer.ScheduleCombo.Value;
            DateTime calendarDate = _messageComposer.DateTimePicker.Value;
            int validityPeriodMinutes = _messageComposer.ValidityPeriodInMinutes.Value;
            string campaignName = _messageComposer.CampaignName.Value;
            int sendingSpeedSeconds = _messageComposer.DelayInSeconds.Value;
            // One reference instant, so the spacing between delayed messages is measured from the
            // same start rather than from loop time.
            DateTime calculateNowDateTime = OzDateTime.Now;

            List<string> phoneNumberList = getNumbers();
            // With no recipients nothing is built and the page is not reset, so the loaded data
            // stays on screen.
            if(phoneNumberList.Count == 0)
            {
                return;
            }

            _cachedKeys = new Dictionary<string, List<string>>();
            List<OzMessageDeliveryTask> deliverytasks = new List<OzMessageDeliveryTask>();

            // x is the row index into the loaded columns. It starts at -1 and is incremented
            // before any skip, so it stays aligned with the recipient list even when rows are
            // skipped. secwait is the running delay total.
            int x = -1;
            int secwait = 0;
            foreach (string phoneNumbers in phoneNumberList)
            {
                string recipient = CyneTraStrings.ToPhoneNumber(phoneNumbers);
                x++;
                 
                string messageEvaluated;
                string messageError;
                // A placeholder missing from the file, or a row past a column's end, skips only
                // this recipient.
                if(!getMessage(x, messageText, out messageEvaluated, out messageError))
                {
                    continue;
                }

                DateTime scheduled = DateTime.Now;
                bool isScheduled = getScheduleDate(x, scheduleCommand, calendarDate, out scheduled);
                // A recipient whose schedule cell is missing or not a date is skipped, not sent at
                // once.
                if (!isScheduled && scheduleCommand != null && scheduleCommand != "- Send immediately -")
                {
                    continue;
                }

                OzMessage message = new OzMessage();

                if (!string.IsNullOrEmpty(senderID))
                {
                    message.FromAddress = senderID;
                }

                message.ToAddress = recipient;
                message.Text = messageEvaluated;

                bool isValidityPeriodSet = false;
                // Only 6 to 20159 minutes set a validity. For example, 60 gives ValidUntil one
                // hour from now, while 0 or 5 leaves it unset.
                if (validityPeriodMinutes > 5 && validityPeriodMinutes < 2016 * 10)
                {
                    isValidityPeriodSet = true;
                    message.ValidUntil = DateTime.Now.AddMinutes(validityPeriodMinutes);
                }

                // A scheduled message's validity is counted from its scheduled time instead of
                // from now.
                if (isScheduled)
                {
                    message.TimeToSend = scheduled;
                    if (isValidityPeriodSet)
                    {
                        message.ValidUntil = scheduled.AddMinutes(validityPeriodMinutes);
                    }
                }

                if (!string.IsNullOrEmpty(campaignName))
                {
                    message.Tags.AddTag("Campaign", campaignName);
                }

                // The delay accumulates per built message. With a 10 second delay, three
                // unscheduled messages get TimeToSend of start+10s, start+20s and start+30s.
                // Scheduled messages also add to the total but keep their own time.
                if (sendingSpeedSeconds > 0)
                {
                    message.DelayAfter = sendingSpeedSeconds;
                    secwait += sendingSpeedSeconds;
                    if (!isScheduled)
                    {
                        message.TimeToSend = calculateNowDateTime.AddSeconds(secwait);
                        if (isValidityPeriodSet)
                        {
                            message.ValidUntil = calculateNowDateTime.AddSeconds(secwait).AddMinutes(validityPeriodMinutes);
                        }
                    }
                }

                OzMessageDeliveryTask deliverytask = new OzMessageDeliveryTask(message);
                deliverytasks.Add(deliverytask);
            }

            // All tasks are built before any is handed over, and they go out in recipient order.
            foreach (OzMessageDeliveryTask dt in deliverytasks)
            {
                C.Msg.Out(dt, false);
            }

            // The sender ID is stored even when every recipient was skipped.
            saveSenderID(senderID);

            Reset();
        }

        /// <summary>
        /// Returns false when the message should go out at once, or when the column cell cannot be
        /// read as a date. Any other combo value is taken as
        /// a column name, and the value in row x is read as a date.
        /// </summary>
        private bool getScheduleDate(int x, string command, DateTime calendarDate, out DateTime scheduled)
        {
            // scheduled starts as now so the out value is set even on the false paths.
            scheduled = OzDateTime.Now;

            if(command == null)
            {
                return false;
            }

            if(command == "- Send immediately -")
            {
                return false;
            }

            // The calendar date is applied unchanged to every recipient.
            if (command == "- Send on date -")
            {
                scheduled = calendarDate;
                return true;
            }

            string value;
            string error;
            // Any other combo value is taken as a column name; if row x has no value, no schedule
            // results.
            if (!getMatchValue(command, x, out value, out error))
            {
                return false;
            }

            // Text that is not a date is tried as a spreadsheet serial number of days since
            // 1899-12-30, with the fraction giving the time of day. For example, 1.5 gives
            // 1899-12-31 12:00.
            if (!DateTime.TryParse(value, out scheduled))
            {
                float f;
                if (float.TryParse(value, out f))
                {
                    // https://support.microsoft.com/en-us/office/date-calculations-and-date-systems-in-excel-e7fe7167-48a9-4b96-bb53-5612a800b487
                    DateTime dt = DateTime.Parse("1899-12-30");
                    dt = dt.AddDays(f);
                    scheduled = dt;
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns row x of the named column, loading the column into _cachedKeys the first time
        /// that key is asked for during a send. It returns false with an error text for an empty
        /// key, an absent source combo, or a row at or past the column's length.
        /// </summary>
        private bool getMatchValue(string key, int x, out string value, out string error)
        {
            value = string.Empty;

            if (string.IsNullOrEmpty(key))
            {
                error = "An empty key was supplied in the message text";
                return false;
            }

            if(_messageComposer.MessageSourceCombo == null)
            {
                error = "Key '" + key + "' was not found in the uploaded file";
                return false;
            }

            List<string> values;
            // The check and the insert run under one lock so a key is never added twice to the
            // dictionary.
            lock (_cachedKeys)
            {
                if (_cachedKeys.ContainsKey(key))
                {
                    values = _cachedKeys[key];
                }
                else
                {
                    values = _excelDisplay.GetColumn(key);
                    _cachedKeys.Add(key, values);
                }
            }

            if(values.Count <= x)
            {
                error = "Key '" + key + "' was not found in row '" + x + "' the uploaded file";
                return false;
            }

            value = values[x];
            error = null;
            return true;
        }

        /// <summary>
        /// Replaces each #Name# with row x of column Name; for example, "Hi #First#" with Ann in
        /// that row gives "Hi Ann". If any key fails, it returns false with the original,
        /// unreplaced text.
        /// </summary>
        private bool getMessage(int x, string messageText, out string messageEvaluated, out string error)
        {
            error = null;
            messageEvaluated = messageText;

            var options = RegexOptions.Singleline;
            // [^#]+ needs at least one character between the signs, so "##" is not treated as a
            // placeholder.
            var matches = Regex.Matches(messageText, "(#[^#]+#)", options);

            List<string> keys = new List<string>();
            foreach (Match match in matches)
            {
                keys.Add(match.Value);
            }

            foreach (string key in keys)
            {
                string keyNoSigns = key.Substring(1, key.Length - 2);
                string val;
                if(!getMatchValue(keyNoSigns, x, out val, out error))
                {
                    messageEvaluated = messageText;
                    return false;
                }

                // Replace changes every occurrence, so a key written twice is filled in both
                // places by its first match.
                messageEvaluated = messageEvaluated.Replace(key, val);
            }

            return true;            
        }

        /// <summary>
        /// With a column combo, the numbers are that column of the loaded data. Otherwise the text
        /// box is split on commas and semicolons, so "123; 456,789" gives three trimmed entries.
        /// Empty entries are kept.
        /// </summary>
        private List<string> getNumbers()
        {
            if(_addressBar.PhoneNumberCombo != null)
            {
                string column = _addressBar.PhoneNumberCombo.SelectedOption.Value;
                return _excelDisplay.GetColumn(column);
            }
            else
            {
                List<string> numbers = new List<string>();
                string numberstext = _addressBar.PhoneNumberTextBox.Value;
                if (!string.IsNullOrEmpty(numberstext))
                {
                    string[] splits = numberstext.Split(new char[] { ',', ';' });
                    foreach (string s in splits)
                    {
                        numbers.Add(s.Trim());
                    }
                }

                return numbers;
            }
        }

        /// <summary>
        /// Adds the sender ID to this user's list unless an entry equal to it, ignoring case, is
        /// already there.
        /// </summary>
        private void saveSenderID(string senderID)
        {
            if (string.IsNullOrEmpty(senderID))
            {
                return;
            }

            OzSMSSenderIDManager senderIDManager = OzSMSSenderIDManager.FindOrCreateSenderIDManager(this.C.ID);
            List<OzSMSSenderID> senderIDs = senderIDManager.Select().Query().Where(x => x.SenderID.ToLower() == senderID.ToLower()).ToList();
            
            if (senderIDs.Count == 0)
            {
                senderIDManager.Add(new OzSMSSenderID(senderID));
            }
        }

        public Page_SMSMessenger_Batch(OzC c)
        {
            this.C = c;
            this.IsAutoDisposable = false;
            SocketLinkEnabled = true;

            buildScreenForUser(this.C);
        }

        /// <summary>
        /// Creates the child controls and puts the address bar and import control into the
        /// composer's top editor areas. It then subscribes to the load events and to this user's
        /// address book, sender ID and template managers.
        /// </summary>
        private void buildScreenForUser(OzC c)
        {
            // initially set..
            this.CSS.Box.Padding = "10px";
            this.CSS.Box.MaxWidth = "100%";
            this.CSS.Background.ColorStr = "#efefef";
            this.CSSUpdate();

            _excelImport = new OzGPC_SMSBatch_ExcelImport();
            _excelImport.OnDataSetLoaded += new EventHandler<OzEventArgs<DataTable, string>>(_excelImport_OnDataSetLoaded);
            _excelImport.IsAutoDisposable = false;

            _excelDisplay = new OzGPC_SMSBatch_ExcelDisplaySimple();
            _excelDisplay.IsAutoDisposable = false;

            _addressBar = new OzGPC_SMSBatch_AddressBar(c);
            _addressBar.OnAddressBookLoaded += new EventHandler<OzEventArgs<DataTable, string>>(_addressBook_OnDataSetLoaded);
            _addressBar.IsAutoDisposable = false;

            _addressbookManager = OzAddressbookManager.FindOrCreateAddressbookManager(this.C.ID);
            _addressbookManager.OnItemCountChanged += new EventHandler<EventArgs>(Addr_OnItemCountChanged);

            _messageComposer = new OzGPC_SMSBatch_Message(c);
            _messageComposer.EditorTopLeft.Content = _addressBar;
            _messageComposer.EditorTopRight.Content = _excelImport;
            _messageComposer.OnMessageSend += new EventHandler<OzEventArgs<string>>(_messageComposer_OnMessageSend);
            _messageComposer.IsAutoDisposable = false;
            Add(_messageComposer);

            // First display has no headers because no data has been loaded yet.
            _addressBar.DisplayAddressBar(null);
            _messageComposer.DisplayMessage(null);

            _senderIDManager = OzSMSSenderIDManager.FindOrCreateSenderIDManager(this.C.ID);
            _senderIDManager.OnItemCountChanged += new EventHandler<EventArgs>(SenderID_OnItemCountChanged);

            _templateManager = OzSMSTemplateManager.FindOrCreateTemplateManager(this.C.ID);
            _templateManager.OnItemCountChanged += new EventHandler<EventArgs>(Template_OnItemCountChanged);
        }

        /// <summary>
        /// A change in the address book count discards any loaded data and redraws the whole page.
        /// </summary>
        private void Addr_OnItemCountChanged(object sender, EventArgs e)
        {
            this.Reset();
        }

        private void Template_OnItemCountChanged(object sender, EventArgs e)
        {
            _messageComposer.DisplayMessage(null);
        }

        public void Reset()
        {
            _excelDisplay.Reset();
            _excelImport.Reset();
            _addressBar.DisplayAddressBar(null);
            _messageComposer.DisplayMessage(null);
        }

        private void SenderID_OnItemCountChanged(object sender, EventArgs e)
        {
            _addressBar.DisplayAddressBar(columnHeaders);
        }

        /// <summary>
        /// Address book data takes the same path as an uploaded file. After that, the recipient
        /// combo is preset to the column named Phone.
        /// </summary>
        private void _addressBook_OnDataSetLoaded(object sender, OzEventArgs<DataTable, string> e)
        {
            _excelImport_OnDataSetLoaded(sender, e);
            if (_addressBar == null
            ||  _addressBar.PhoneNumberCombo == null)
            {
                return;
            }

            _addressBar.PhoneNumberCombo.SetComboValue("Phone");
        }

        /// <summary>
        /// Shows the table, keeps its headers in columnHeaders and makes the display the composer's
        /// extra tab. It then redraws the address bar and composer with those headers.
        /// </summary>
        private void _excelImport_OnDataSetLoaded(object sender, OzEventArgs<DataTable, string> e)
        {
            OzItemManager<OzGridRow> grid;
            _excelDisplay.DisplayDataSet(e.Item1, e.Item2, out columnHeaders, out grid);
            _messageComposer.ExtraTab = _excelDisplay;
            _addressBar.DisplayAddressBar(columnHeaders);
            _messageComposer.DisplayMessage(columnHeaders);
            _messageComposer.Refresh();
        }
        
        /// <summary>
        /// Each removal builds a new delegate, which still detaches the handler because delegates
        /// compare equal by target and method.
        /// </summary>
        public override void Dispose()
        {
            if(_excelImport != null)
            {
                _excelImport.OnDataSetLoaded -= new EventHandler<OzEventArgs<DataTable, string>>(_excelImport_OnDataSetLoaded);
            }

            if (_addressBar != null)
            {
                _addressBar.OnAddressBookLoaded -= new EventHandler<OzEventArgs<DataTable, string>>(_addressBook_OnDataSetLoaded);
            }

            if (_senderIDManager != null)
            {
                _senderIDManager.OnItemCountChanged -= new EventHandler<EventArgs>(SenderID_OnItemCountChanged);
            }
            
            if (_templateManager != null)
            {
                _templateManager.OnItemCountChanged -= new EventHandler<EventArgs>(Template_OnItemCountChanged);
            }

            if(_addressbookManager != null)
            {
                _addressbookManager.OnItemCountChanged -= new EventHandler<EventArgs>(Addr_OnItemCountChanged);
            }
            base.Dispose();
        }
    }
}
