/*
 * Builds the SMS batch composer. A top strip holds two host containers and the message source
 * combo. Below it is a tab control with a Write tab, an Advanced tab and an optional Data tab.
 * DisplayMessage drives the build and must create the composer text box before any combo whose
 * OnChange script names that box's ID. The Send button raises OnMessageSend with the text box
 * value, while the schedule, validity, delay and campaign inputs are public controls, all replaced
 * each time DisplayMessage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    internal class OzGPC_SMSBatch_Message : OzGPC_Container
    {
        /// <summary>
        /// The public input controls here are null until DisplayMessage builds them, and every call
        /// replaces them with new instances.
        /// </summary>
        public OzGPC_TextBox CampaignName;
        OzGPC_List _messageSourceDisplay;
        public OzGPC_ComboBox<string> MessageSourceCombo;
        OzGPC_Button _sendButton;
        public event EventHandler<OzEventArgs<string>> OnMessageSend;
        public OzGPC_ComboBox<string> ScheduleCombo;
        /// <summary>
        /// These are the fixed first two entries of the schedule combo. Any column names passed to
        /// DisplayMessage follow them.
        /// </summary>
        public const string SendImmediately = "- Send immediately -";
        public const string SendOnDate = "- Send on date -";
        public OzGPC_DateTimePicker DateTimePicker;
        public OzGPC_NumberPicker<int> ValidityPeriodInMinutes;
        public OzGPC_NumberPicker<int> DelayInSeconds;
        private OzGPC_SMSE_MessageText _composerTxtbox;
        /// <summary>
        /// Read only when each control is built, so changing it after DisplayMessage does not
        /// restyle controls already shown.
        /// </summary>
        public string fontSize;
        public OzGPC_Container EditorTopRight;
        public OzGPC_Container EditorTopLeft;
        /// <summary>
        /// Owner object whose ID names the tab control and selects the template store.
        /// </summary>
        OzC C;

        /// <summary>
        /// EditorTopLeft and EditorTopRight are created once here and re-added to the new layout on
        /// each DisplayMessage call. Like this control, they are marked not auto-disposable.
        /// </summary>
        public OzGPC_SMSBatch_Message(OzC c)
        {
            this.SocketLinkEnabled = true;
            IsAutoDisposable = false;
            C = c;
            fontSize = "20px";
            this.CSS.Box.MarginTop = "0px";
            this.CSS.Background.ColorStr = "#efefef";
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
            EditorTopLeft = new OzGPC_Container();
            EditorTopLeft.IsAutoDisposable = false;
            EditorTopRight = new OzGPC_Container();
            EditorTopRight.CSS.Background.ColorStr = "#efefef";
            EditorTopRight.CSS.Box.Width = "100%";
            EditorTopRight.CSS.Box.Padding = "10px";
            EditorTopRight.CSSUpdate();
            EditorTopRight.IsAutoDisposable = false;
        }

        OzGPC_TabControl _tabControl;

        /// <summary>
        /// Builds the Advanced tab. The rows appear in the order they are added: schedule, date,
        /// validity, delay, campaign name. Each helper also assigns the public field that its row
        /// holds.
        /// </summary>
        private OzGPC createMessageAdvanced(string[] options)
        {
            OzGPC_List page = new OzGPC_List();
            page.ItemDistance = "10px";
            page.Orientation = OzListItemType.Vertical;
            page.CSS.Box.Padding = "10px";
            page.CSS.Box.MinWidth = "580px";
            page.CSS.Box.MinHeight = "300px";
            page.CSS.Background.ColorStr = "#aabff7";
            page.CSSUpdate();
            var P = createSchedulerCombo(options);
            page.Add(P);
            var S = createScheduleCalendar();
            page.Add(S);
            var Val = createValidityPeriod();
            page.Add(Val);
            var del = createDelayPeriod();
            page.Add(del);
            var campaignName = createCampaignNameTextBox();
            page.Add(campaignName);
            return page;
        }

        private OzGPC createCampaignNameTextBox()
        {
            var page = new OzGPC_List();
            page.Orientation = OzListItemType.Horizontal;
            page.ItemDistance = "10px";
            page.CSSUpdate();
            var hipLabel = new OzGPC_Label("Campaign:");
            hipLabel.CSS.Box.Width = "100px";
            hipLabel.CSS.Box.PaddingTop = "5px";
            hipLabel.CSSUpdate();
            page.Add(hipLabel);
            CampaignName = new OzGPC_TextBox();
            CampaignName.CSS.Box.Width = "400px";
            CampaignName.CSS.Text.FontSize = fontSize;
            CampaignName.CSSUpdate();
            CampaignName.Placeholder = "Create a name to identify this campaign";
            page.Add(CampaignName);
            var hint = new OzGPC_Hint("Campaign names are optional. They help you identify the messages you have sent in one batch.");
            hint.CSS.Box.PaddingTop = "5px";
            hint.CSSUpdate();
            page.Add(hint);
            return page;
        }

        /// <summary>
        /// Returns an empty placeholder when there are no column names. In that case
        /// MessageSourceCombo is not rebuilt and keeps whatever it held before.
        /// </summary>
        private OzGPC createMessageSourceSelector(string[] options)
        {
            if (options == null || options.Length == 0)
            {
                return new OzGPC_Null();
            }
            _messageSourceDisplay = new OzGPC_List();
            _messageSourceDisplay.Orientation = OzListItemType.Horizontal;
            _messageSourceDisplay.ItemDistance = "10px";
            _messageSourceDisplay.CSS.Box.Display = BoxDisplay.Block;
            _messageSourceDisplay.CSS.Box.Padding = "10px";
            _messageSourceDisplay.CSS.Box.PaddingTop = "0px";
            _messageSourceDisplay.CSS.Box.MarginTop = "0px";
            _messageSourceDisplay.CSS.Box.Width = "100%";
            _messageSourceDisplay.CSS.Background.ColorStr = "#efefef";
            _messageSourceDisplay.CSSUpdate();
            OzGPC_Label hipLabel = new OzGPC_Label("Message:");
            hipLabel.CSS.Box.Width = "60px";
            hipLabel.CSSUpdate();
            _messageSourceDisplay.Add(hipLabel);
            var options1 = options.ToList();
            // A leading entry lets the user return to typing a free message.
            options1.Insert(0, "- Type in message -");
            MessageSourceCombo = new OzGPC_ComboBox<string>("MessageSource");
            MessageSourceCombo.CSS.Text.FontSize = fontSize;
            MessageSourceCombo.CSS.Box.Width = "200px";
            MessageSourceCombo.CSSUpdate();
            foreach (string str in options1)
            {
                // Option values are HTML-encoded and wrapped in #, while the visible label keeps
                // the raw text. Example: column Name yields value "#Name#" and label Name. The
                // type-in entry gets an empty value instead.
                var strencoded = CyneTraStrings.HtmlSpecialChars(str, false);
                if (str == "- Type in message -")
                {
                    MessageSourceCombo.AddOption("", str);
                    continue;
                }
                MessageSourceCombo.AddOption("#" + strencoded + "#", str);
            }
            // Needs _composerTxtbox to exist already, which is why DisplayMessage builds the
            // composer first. Choosing an option runs this script against the message box, located
            // by its ID.
            OzJSFunction func = new OzJSFunction(
                "clearAndAddKeyWordToMessageBox(this, '" + _composerTxtbox.MessageBox.ID + "');");
            MessageSourceCombo.JS.Script.InitScript(OzScriptType.OnChange);
            MessageSourceCombo.JS.Script.OnChange.Function = func;
            _messageSourceDisplay.Add(MessageSourceCombo);
            return _messageSourceDisplay;
        }

        /// <summary>
        /// Raises OnMessageSend with the message text and returns quietly when nothing has
        /// subscribed.
        /// </summary>
        private void CallOnDataSetLoaded(string message)
        {
            if (OnMessageSend == null)
            {
                return;
            }

            this.OnMessageSend?.Raise(this, new OzEventArgs<string>(message));
        }

        private OzGPC createSendButton()
        {
            _sendButton = new OzGPC_Button("Send");
            _sendButton.JS.OnClick += Send_OnClick;
            _sendButton.Class = "OzBlueControlButton OzControlButton";
            _sendButton.CSS.Text.FontSize = "20px";
            _sendButton.CSS.Box.Height = "40px";
            _sendButton.CSS.Box.Width = "180px";
            _sendButton.CSSUpdate();
            return _sendButton;
        }

        /// <summary>
        /// Takes the composer box's value at the moment of the click and passes it on through
        /// OnMessageSend.
        /// </summary>
        private void Send_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var message = _composerTxtbox.MessageBox.Value;
            CallOnDataSetLoaded(message);
        }

        private OzGPC createSchedulerCombo(string[] options)
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Horizontal;
            page.ItemDistance = "10px";
            page.CSS.Background.ColorStr = "#aabff7";
            page.CSSUpdate();
            OzGPC_Label hipLabel = new OzGPC_Label("Schedule:");
            hipLabel.CSS.Box.Width = "100px";
            hipLabel.CSS.Box.PaddingTop = "5px";
            hipLabel.CSSUpdate();
            page.Add(hipLabel);
            // SendImmediately and SendOnDate always come first, so column names start at the third
            // entry.
            var options1 = new List<string>();
            options1.Add(SendImmediately);
            options1.Add(SendOnDate);
            if (options != null && options.Length != 0)
            {
                options1.AddRange(options);
            }

            ScheduleCombo = new OzGPC_ComboBox<string>("MessageSchedule");
            ScheduleCombo.CSS.Text.FontSize = fontSize;
            ScheduleCombo.CSS.Box.Width = "300px";
            ScheduleCombo.CSSUpdate();
            foreach (string str in options1)
            {
                // Each option's value is the HTML-encoded text and its label is the raw text.
                var strencoded = CyneTraStrings.HtmlSpecialChars(str, false);
                ScheduleCombo.AddOption(strencoded, str);
            }

            page.Add(ScheduleCombo);
            return page;
        }


        private OzGPC createScheduleCalendar()
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Horizontal;
            page.ItemDistance = "10px";
            page.CSSUpdate();
            OzGPC_Label hipLabel = new OzGPC_Label("Send on date:");
            hipLabel.CSS.Box.Width = "100px";
            hipLabel.CSS.Box.PaddingTop = "10px";
            hipLabel.CSSUpdate();
            page.Add(hipLabel);
            DateTimePicker = new OzGPC_DateTimePicker();
            // Starts at the local time at which the control is built.
            DateTimePicker.Value = DateTime.Now;
            page.Add(DateTimePicker);
            return page;
        }

        private OzGPC createValidityPeriod()
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Horizontal;
            page.ItemDistance = "10px";
            page.CSSUpdate();
            OzGPC_Label hipLabel = new OzGPC_Label("Valid until:");
            hipLabel.CSS.Box.Width = "100px";
            hipLabel.CSS.Box.PaddingTop = "5px";
            hipLabel.CSSUpdate();
            page.Add(hipLabel);
            ValidityPeriodInMinutes = new OzGPC_NumberPickerInt();
            // Starts at 0, which per the hint keeps the network's default validity.
            ValidityPeriodInMinutes.Value = 0;
            ValidityPeriodInMinutes.CSS.Text.FontSize = fontSize;
            ValidityPeriodInMinutes.CSSUpdate();
            page.Add(ValidityPeriodInMinutes);
            OzGPC_Label minLabel = new OzGPC_Label("minutes");
            minLabel.CSS.Box.PaddingTop = "5px";
            minLabel.CSSUpdate();
            page.Add(minLabel);
            OzGPC_Hint hint = new OzGPC_Hint(
                "After the validity period of the SMS expires, the network will delete it. 0 means, that the default network value will be used, which is usually one week. To change this pick a value greater then 5.");
            hint.CSS.Box.PaddingTop = "5px";
            hint.CSSUpdate();
            page.Add(hint);
            return page;
        }


        private OzGPC createDelayPeriod()
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Horizontal;
            page.ItemDistance = "10px";
            page.CSSUpdate();
            OzGPC_Label hipLabel = new OzGPC_Label("Delay between:");
            hipLabel.CSS.Box.Width = "100px";
            hipLabel.CSS.Box.PaddingTop = "5px";
            hipLabel.CSSUpdate();
            page.Add(hipLabel);
            DelayInSeconds = new OzGPC_NumberPickerInt();
            // Starts at 0, meaning no delay between submissions.
            DelayInSeconds.Value = 0;
            DelayInSeconds.CSS.Text.FontSize = fontSize;
            DelayInSeconds.CSSUpdate();
            page.Add(DelayInSeconds);
            OzGPC_Label sLabel = new OzGPC_Label("seconds");
            sLabel.CSS.Box.PaddingTop = "5px";
            sLabel.CSSUpdate();
            page.Add(sLabel);
            OzGPC_Hint hint = new OzGPC_Hint(
                "In some cases you might want to put a delay between SMS messages." +
                "For example if you ask people to call you back, you would not want to send a very" +
                "large number of SMS messages at the same time. " +
                "Set the delay you wish to keep between message" +
                "submissions.");
            hint.CSS.Box.PaddingTop = "5px";
            hint.CSSUpdate();
            page.Add(hint);
            return page;
        }


        /// <summary>
        /// The ID is "TabControlComposer_" plus C's ID, or a random number string when C is null.
        /// </summary>
        private OzGPC_TabControl createDefaultTabControl()
        {
            string IDfromC;
            if (C != null)
            {
                IDfromC = C.ID;
            }
            else
            {
                IDfromC = CyneTraStrings.RandomIntString();
            }

            // Tabs sit on the left and content is kept on the client side. Flex 1 lets the control
            // fill the remaining space.
            OzGPC_TabControl TabConnected =
                new OzGPC_TabControl(TabPosition.Left,
                    OzGPC_TabControl.TabControlStyle.Fullpage,
                    OzContentStoreMode.ClientSide)
                {
                    ID = "TabControlComposer_" + IDfromC,
                    CSS = { Box = { Flex = "1", Height = "100%", Width = "auto" }, Background = { ColorStr = "#efefef" } }
                };
            TabConnected.CSSUpdate();
            TabConnected.IsAutoDisposable = false;
            return TabConnected;
        }

        /// <summary>
        /// Creates _composerTxtbox before the keyword and template combos because both write the
        /// box ID into their OnChange scripts. The Send button goes into the box's bottom-right
        /// slot.
        /// </summary>
        private OzGPC createMessageComposer(string[] options)
        {
            OzGPC_List verticalList = new OzGPC_List(); 
            verticalList.Orientation = OzListItemType.Vertical;
            verticalList.CSS.Box.MarginTop = "0px";
            verticalList.CSSUpdate();
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Vertical;
            page.ItemDistance = "10px";
            page.CSS.Box.Display = BoxDisplay.Block;
            page.CSS.Box.PaddingLeft = "10px";
            page.CSS.Box.PaddingRight = "10px";
            page.CSS.Box.PaddingTop = "5px";
            page.CSS.Box.PaddingBottom = "10px";
            page.CSS.Box.MarginTop = "0px";
            page.CSS.Background.ColorStr = "#aabff7";
            page.CSSUpdate();
            _composerTxtbox = new OzGPC_SMSE_MessageText();
            _composerTxtbox.MessageBox.CSS.Text.FontSize = fontSize;
            _composerTxtbox.MessageBox.CSS.Box.MarginTop = "10px";
            _composerTxtbox.MessageBox.CSS.Box.Width = "560px";
            _composerTxtbox.MessageBox.CSS.Box.MarginBottom = "10px";
            _composerTxtbox.MessageBox.CSSUpdate();
            page.Add(_composerTxtbox);
            OzGPC b = createSendButton();
            _composerTxtbox.BottomRight.Content = b;
            // The insert-field combo appears only when column names were given.
            if (options != null && options.Length != 0)
            {
                OzGPC TemplateContent = createMessageKeywordCombo(options);
                page.Add(TemplateContent);
            }
            // The template block is always built but added only when at least one template exists.
            OzGPC templates = createTemplateBlock(out var templatecount);
            templates.CSS.Box.PaddingLeft = "10px";
            templates.CSS.Box.PaddingRight = "10px";
            templates.CSSUpdate();
            verticalList.Add(page);
            if (templatecount > 0)
            {
                verticalList.Add(templates);
            }

            return verticalList;
        }

        /// <summary>
        /// Unlike the source selector, this combo calls addKeyWordToMessageBox. Its first entry has
        /// an empty value.
        /// </summary>
        private OzGPC createMessageKeywordCombo(string[] options)
        {
            OzGPC_ComboBox<string> combo = new OzGPC_ComboBox<string>("MessageSource");
            combo.CSS.Text.FontSize = fontSize;
            combo.CSS.Box.MarginTop = "0px";
            combo.CSSUpdate();
            combo.AddOption("", " - Insert field - ");
            foreach (string key in options)
            {
                string keyencoded = CyneTraStrings.HtmlSpecialChars(key, false);
                combo.AddOption("#" + keyencoded + "#", key);
            }

            OzJSFunction func = new OzJSFunction(
                "addKeyWordToMessageBox(this, '" + _composerTxtbox.MessageBox.ID + "');");
            combo.JS.Script.InitScript(OzScriptType.OnChange);
            combo.JS.Script.OnChange.Function = func;
            return combo;
        }

        private OzGPC createTemplateBlock(out int templateCount)
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Vertical;
            page.ItemDistance = "5px";
            page.CSS.Box.Display = BoxDisplay.Block;
            page.CSS.Box.PaddingTop = "10px";
            page.CSS.Box.PaddingBottom = "10px";
            page.CSS.Background.ColorStr = "#efefef";
            page.CSS.Box.Width = "100%";
            page.CSSUpdate();
            OzGPC TemplateCombo = createTemplateCombo(out templateCount);
            page.Add(TemplateCombo);
            return page;
        }

        /// <summary>
        /// Template texts come from the template manager found or created for C's ID. The returned
        /// count decides whether createMessageComposer shows the block. Each option's value is the
        /// encoded template text, so choosing one loads it into the box through
        /// clearAndAddKeyWordToMessageBox.
        /// </summary>
        private OzGPC createTemplateCombo(out int templateCount)
        {
            List<string> listOfContents = OzSMSTemplateManager.FindOrCreateTemplateManager(C.ID)
                .Select().Query().ToList().Select(x => x.Text).ToList();
            templateCount = listOfContents.Count();
            OzGPC_ComboBox<string> combo = new OzGPC_ComboBox<string>("MessageTemplates");
            combo.CSS.Box.MaxWidth = "380px";
            combo.CSS.Text.FontSize = fontSize;
            combo.CSSUpdate();
            combo.AddOption("", " - Select template - ");
            foreach (string str in listOfContents)
            {
                var strencoded = CyneTraStrings.HtmlSpecialChars(str, false);
                combo.AddOption(strencoded, str);
            }

            OzJSFunction func = new OzJSFunction(
                "clearAndAddKeyWordToMessageBox(this, '" + _composerTxtbox.MessageBox.ID + "');");
            combo.JS.Script.InitScript(OzScriptType.OnChange);
            combo.JS.Script.OnChange.Function = func;
            return combo;
        }

        /// <summary>
        /// Adds SMS_Batch.js to the base class's head elements so that it loads with this control.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var baseOfOzHtmlHeads = base.HeadElements();
            baseOfOzHtmlHeads.Add(new OzHtmlHead_Script("SMS_Batch.js"));
            return baseOfOzHtmlHeads;
        }

        /// <summary>
        /// Rebuilds the whole view and replaces Content, so it can be called again with new column
        /// headers. columnHeaders feeds the keyword combo, the source selector and the schedule
        /// combo alike.
        /// </summary>
        public void DisplayMessage(string[] columnHeaders)
        {
            OzGPC_List page = new OzGPC_List();
            page.Orientation = OzListItemType.Vertical;
            OzGPC_List editor = new OzGPC_List();
            editor.Orientation = OzListItemType.Horizontal;
            editor.CSS.Box.Width = "100%";
            editor.CSSUpdate();
            OzGPC_List editorin = new OzGPC_List();
            page.Orientation = OzListItemType.Vertical;
            page.ItemDistance = "0px";
            // Must run before createMessageSourceSelector, which reads _composerTxtbox.
            OzGPC content = createMessageComposer(columnHeaders);
            OzGPC content1 = createMessageSourceSelector(columnHeaders);
            editorin.Add(EditorTopLeft);
            editorin.Add(content1);
            editor.Add(editorin);
            editor.Add(EditorTopRight);
            // Tabs are added in this order: Write, Advanced, then Data when ExtraTab is set.
            _tabControl = createDefaultTabControl();
            OzProvidedTabPage tabpage0 =
                new OzProvidedTabPage(
                    "Write", content, "events.svg", OzVisibility.Visible,
                    "OzBlueControlButton OzControlButton");
            var TAB0 = _tabControl.AddTab(tabpage0.Label, tabpage0.GPC);
            TAB0.CSS.Background.ColorStr = "#efefef";
            TAB0.CSS.Box.Width = "";
            TAB0.CSSUpdate();
            OzGPC content2 = createMessageAdvanced(columnHeaders);
            OzProvidedTabPage tabpage1 =
                new OzProvidedTabPage(
                    "Advanced", content2, "events.svg", OzVisibility.Visible,
                    "OzBlueControlButton OzControlButton");
            var TAB1 = _tabControl.AddTab(tabpage1.Label, tabpage1.GPC);
            TAB1.CSS.Background.ColorStr = "#efefef";
            TAB1.CSS.Box.Width = "";
            TAB1.CSSUpdate();
            // ExtraTab is read only at build time, so setting it later takes another
            // DisplayMessage call to show it.
            if (ExtraTab != null)
            {
                OzProvidedTabPage tabpage2 =
                    new OzProvidedTabPage(
                        "Data", ExtraTab, "events.svg", OzVisibility.Visible,
                        "OzBlueControlButton OzControlButton");
                var TAB2 = _tabControl.AddTab(tabpage2.Label, tabpage2.GPC);
                TAB2.CSS.Background.ColorStr = "#efefef";
                TAB2.CSS.Box.Width = "unset";
                TAB2.CSSUpdate();
                TAB2.IsAutoDisposable = false;
            }
            page.Add(editor);
            page.Add(_tabControl);
            Content = page;
            Refresh();
        }

        /// <summary>
        /// Optional content for the Data tab. Null leaves that tab out.
        /// </summary>
        public OzGPC ExtraTab { get; set; }
    }
}
