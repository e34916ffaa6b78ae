/*
 * Runs a serial terminal page. A toolbar picks the port, speed and handshake; one text area with
 * Send composes outgoing data, and another shows received data. Connect builds an
 * OzConfigOfSerialPort from the toolbar, creates the port through OzSerialPortFactory and
 * subscribes to its data, connect and disconnect events. Disconnect and Dispose unsubscribe,
 * disconnect and dispose the port. The port field and the Enabled state of the two connection
 * buttons are the shared state these handlers read and update, and all traffic is logged to the
 * app's log source.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Ozeki
{
    class Page_Terminal_Home : OzGPC_List
    {
        /// <summary>
        /// Received data accumulates here; Clear empties it and Port_OnDataReceived appends to it.
        /// </summary>
        private OzGPC_TextArea _textAreaDataIn;
        private OzGPC_Button _buttonClear;
        private OzGPC_CheckBox _checkboxVisualizeCRLF;
        private OzGPC_CheckBox _checkboxHexInput;


        /// <summary>
        /// Toolbar controls that createSerialPortConfig reads on each Connect click; the Enabled
        /// flags of the two buttons also act as the connection state.
        /// </summary>
        private OzGPC_ComboSerialPortList_Editable comboSerialPortList;
        private OzGPC_Button buttonConnect;
        private OzGPC_Button buttonDisconnect;
        private OzGPC_ComboBoxEditable comboPortSpeed;
        private OzGPC_ComboBox comboPortHandshake;

        /// <summary>
        /// Send-side controls, read only in buttonSendClick at the moment of each click.
        /// </summary>
        private OzGPC_TextArea _textAreaDataOut;
        private OzGPC_Button _buttonSend;
        private OzGPC_CheckBox _checkboxTrim;
        private OzGPC_CheckBox _checkboxCrLf;
        private OzGPC_CheckBox _checkboxHexOutput;

        /// <summary>
        /// Open serial port, or null when not connected. It is set only in
        /// openConnectionAndWireupEvents and cleared in closeConnectionAndWiredownEvents, and
        /// buttonSendClick does nothing while it is null.
        /// </summary>
        private OzP port;



        public Page_Terminal_Home() : base()
        {
            CSS.Box.Width = "100%";
            CSS.Background.ColorStr = "#6d6d6d";
            CSSUpdate();

            // The toolbar is built first because the Port_OnDisconnected call below uses
            // buttonConnect and buttonDisconnect, which createToolbar creates.
            OzGPC toolbar = createToolbar();
            OzGPC l_splitContainer = createSplitContainer();
            AddItems(toolbar, l_splitContainer);

            // Called with null arguments to set the starting state with no port: Connect enabled
            // and Disconnect disabled. It also writes a Disconnected entry to the log.
            Port_OnDisconnected(this, null);
        }

        /// <summary>
        /// Reads the current toolbar values into a new config; the port name is taken as typed in
        /// the editable combo.
        /// </summary>
        private OzConfigOfSerialPort createSerialPortConfig()
        {
            OzConfigOfSerialPort l_result = new OzConfigOfSerialPort();
            l_result.Name = comboSerialPortList.Value;

            try
            {
                // An unparsable speed such as "abc" or an empty box makes int.Parse throw. The
                // catch then resets the combo to 115200 and refreshes it so the browser shows the
                // corrected value.
                l_result.BaudRate = int.Parse(comboPortSpeed.Value);
            }
            catch
            {
                comboPortSpeed.Value = "115200";
                comboPortSpeed.Refresh();
                l_result.BaudRate = 115200;
            }

            // The strings match the four handshake combo options; any other value falls back to
            // Handshake.None.
            switch (comboPortHandshake.Value)
            {
                case "RequestToSendXOnXOff": l_result.HandShake = Handshake.RequestToSendXOnXOff; break;
                case "RequestToSend": l_result.HandShake = Handshake.RequestToSend; break;
                case "XOnXOff": l_result.HandShake = Handshake.XOnXOff; break;
                default: l_result.HandShake = Handshake.None; break;
            }

            return l_result;
        }

        /// <summary>
        /// Puts the send area in pane 1 and the received-data area in pane 2 of a split container.
        /// Minimum ranges are 20 and 30, and the separator is 10 wide with the gradient from
        /// createSeparatorBar.
        /// </summary>
        private OzGPC createSplitContainer()
        {
            var l_inputContainer = createDataOutContainer();
            l_inputContainer.CSS.Box.Width = "100%";
            l_inputContainer.CSSUpdate();

            var l_outputContainer = createDataInContainer();
            l_outputContainer.CSS.Box.Width = "100%";
            l_outputContainer.CSSUpdate();

            var l_splitContainer = new OzGPC_SplitContainer(1);
            l_splitContainer.CSS.Box.Flex = "1";
            l_splitContainer.CSS.Box.Width = "100%";
            l_splitContainer.CSSUpdate();
            l_splitContainer.SetSeparatorColor(1, createSeparatorBar());
            l_splitContainer.SetRangesInPixels(new int[] { 250 });
            l_splitContainer.SetMinRange(1, 20);
            l_splitContainer.SetMinRange(2, 30);
            l_splitContainer.SetSeparatorSize(1, 10);
            l_splitContainer.SetContent(1, l_inputContainer);
            l_splitContainer.SetContent(2, l_outputContainer);
            
            return l_splitContainer;
        }

        /// <summary>
        /// Stops sit at positions 0, 10, 90 and 100. Stops 10 and 90 share one color, giving a flat
        /// middle band with its own colors at each edge.
        /// </summary>
        private OzLinearGradient createSeparatorBar()
        {
            var l_color1 = new OzGradientColor(OzColorTranslator.FromHtml("#303030"), 0);
            var l_color2 = new OzGradientColor(OzColorTranslator.FromHtml("#dbdce2"), 10);
            var l_color3 = new OzGradientColor(OzColorTranslator.FromHtml("#dbdce2"), 90);
            var l_color4 = new OzGradientColor(OzColorTranslator.FromHtml("#303060"), 100);
            var l_colors = new System.Collections.Generic.List<OzGradientColor>() { l_color1, l_color2, l_color3, l_color4 };
            return new OzLinearGradient(OzGradientDirection.TopToBottom, l_colors);
        }

        /// <summary>
        /// Builds the received-data text area beside a narrow column holding Clear and the two
        /// display checkboxes. SocketLinkEnabled is set on this text area, and both writers to it
        /// call Socket.Refresh as well as Refresh.
        /// </summary>
        private OzGPC createDataInContainer()
        {
            _textAreaDataIn = new OzGPC_TextArea("TextAreaDataIn", "", "", 6, 35, 340, true);
            _textAreaDataIn.CSS.Box.Width = "100%";
            _textAreaDataIn.CSS.Text.FontSize = "20px";
            _textAreaDataIn.CSS.Text.FontFamily = "Courier";
            _textAreaDataIn.CSSUpdate();
            _textAreaDataIn.SocketLinkEnabled = true;



            var l_moreActions = new OzGPC_List();
            l_moreActions.CSS.Box.Width = "140px";
            l_moreActions.CSS.Box.PaddingTop = "10px";
            l_moreActions.CSS.Box.PaddingLeft = "10px";
            l_moreActions.CSS.Background.ColorStr = "#cccdce";
            l_moreActions.CSSUpdate();
            l_moreActions.AddItems(createButtonClear(), createVisualizeCRLFCheckbox(), createHexInputCheckbox());



            OzGPC_List l_inputContainer = new OzGPC_List();
            l_inputContainer.Orientation = OzListItemType.Horizontal;
            l_inputContainer.AddItems(_textAreaDataIn, l_moreActions);
            return l_inputContainer;
        }

        private OzGPC createVisualizeCRLFCheckbox()
        {
            _checkboxVisualizeCRLF = new OzGPC_CheckBox("Visualize");
            // CR/LF marking starts checked, so received line breaks are shown as markers by
            // default.
            _checkboxVisualizeCRLF.Checked = true;
            var l_label = new OzGPC_Label("View CR/LF");
            var l_container = new OzGPC_List();
            l_container.Orientation = OzListItemType.Horizontal;
            l_container.ItemDistance = "5px";
            l_container.AddItems(_checkboxVisualizeCRLF, l_label);
            
            return l_container;
        }

        private string visualizeCRLF(string str)
        {
            if (!_checkboxVisualizeCRLF.Checked)
                return str;

            str = str.Replace('\r'.ToString(), "<CR>");
            str = str.Replace('\n'.ToString(), "<LF>\n");
            str = str.Replace('\u001A'.ToString(), "<SUB>");
            return str;
        }

        private OzGPC createHexInputCheckbox()
        {
            _checkboxHexInput = new OzGPC_CheckBox("Visualize");
            var l_label = new OzGPC_Label("View Hex");
            var l_container = new OzGPC_List();
            l_container.Orientation = OzListItemType.Horizontal;
            l_container.ItemDistance = "5px";
            l_container.AddItems(_checkboxHexInput, l_label);

            return l_container;
        }

        /// <summary>
        /// Runs after visualizeCRLF. When both boxes are checked, the inserted markers such as
        /// "&lt;CR&gt;" are passed to CyneTraStrings.ToHexString instead of the raw control
        /// characters.
        /// </summary>
        private string visualizeHexInput(string str)
        {
            if (!(_checkboxHexInput.Checked))
                return str;

            str = CyneTraStrings.ToHexString(str);
            return str;
        }

        private OzGPC createButtonClear()
        {
            _buttonClear = new OzGPC_Button("Clear");
            _buttonClear.AddClass("OzOrangeControlButton OzControlButton");
            _buttonClear.JS.OnClick += buttonClearClick;
            return _buttonClear;
        }

        /// <summary>
        /// Empties the received text, then refreshes both the socket link and the control so the
        /// cleared value reaches the browser.
        /// </summary>
        private void buttonClearClick(object sender, OzAjaxUpdateArgs e)
        {
            _textAreaDataIn.Value = "";
            _textAreaDataIn.Socket.Refresh();
            _textAreaDataIn.Refresh();
        }

        /// <summary>
        /// Runs for each port data event. The PDU is read as an OzPDUString, and its text goes
        /// through CR/LF marking and then hex display. The result is appended to what is already
        /// shown and logged with the incoming "--&gt;" marker, so the log holds the displayed form,
        /// not the raw string.
        /// </summary>
        private void Port_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            var str = (e.PDU as OzPDUString).Str;

            string l_toDisplay = visualizeCRLF(str);
            l_toDisplay = visualizeHexInput(l_toDisplay);
            _textAreaDataIn.Value += l_toDisplay;

            _textAreaDataIn.Socket.Refresh();
            _textAreaDataIn.Refresh();
            OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "-->", l_toDisplay, false, false);
        }


        /// <summary>
        /// The port list, speed and handshake combos come before Connect and Disconnect in one
        /// horizontal row. The combos are kept in fields because createSerialPortConfig reads them
        /// later.
        /// </summary>
        private OzGPC createToolbar()
        {
            comboSerialPortList = new OzGPC_ComboSerialPortList_Editable();
            comboSerialPortList.InputBox.CSS.Box.Height = "30px";
            comboSerialPortList.InputBox.CSS.Box.Width = "600px";
            comboSerialPortList.InputBox.CSS.Box.MaxWidth = "600px";
            comboSerialPortList.InputBox.CSSUpdate();

            var l_toolbar = new OzGPC_List();
            l_toolbar.Orientation = OzListItemType.Horizontal;
            l_toolbar.ItemDistance = "5px";
            l_toolbar.CSS.Box.PaddingTop = "15px";
            l_toolbar.CSS.Box.PaddingLeft = "8px";
            l_toolbar.CSS.Box.VerticalAlign = BoxVerticalAlign.Middle;
            l_toolbar.CSS.Text.FontSize = "16px";
            l_toolbar.CSSUpdate();
            l_toolbar.Add(comboSerialPortList);
            l_toolbar.Add(createPortSpeedCombo());
            l_toolbar.Add(createPortHandshakeCombo());
            l_toolbar.Add(createButtonConnect());            
            l_toolbar.Add(createButtonDisconnect());

            
            return l_toolbar;
        }

        private OzGPC createButtonConnect()
        {
            buttonConnect = new OzGPC_Button("Connect");
            buttonConnect.CSS.Text.FontSize = "14px";
            buttonConnect.CSSUpdate();
            buttonConnect.AddClass("OzGrayControlButton OzControlButton");
            buttonConnect.JS.OnClick += Connect_OnClick;
            return buttonConnect;
        }

        private void Connect_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            openConnectionAndWireupEvents();
        }

        private OzGPC createButtonDisconnect()
        {
            buttonDisconnect = new OzGPC_Button("Disconnect");
            buttonDisconnect.CSS.Text.FontSize = "14px";
            buttonDisconnect.CSSUpdate();
            buttonDisconnect.AddClass("OzGrayControlButton OzControlButton");
            buttonDisconnect.JS.OnClick += Disconnect_OnClick;
            return buttonDisconnect;
        }

        private void Disconnect_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            closeConnectionAndWiredownEvents();
        }

        /// <summary>
        /// The box is editable, so any typed text reaches int.Parse in createSerialPortConfig.
        /// Unparsable text falls back to 115200, the same default set here.
        /// </summary>
        private OzGPC_ComboBoxEditable createPortSpeedCombo()
        {
            comboPortSpeed = new OzGPC_ComboBoxEditable("PortSpeed");
            comboPortSpeed.AddOption("460800");
            comboPortSpeed.AddOption("256000");
            comboPortSpeed.AddOption("230400");
            comboPortSpeed.AddOption("115200");
            comboPortSpeed.AddOption("57600");
            comboPortSpeed.AddOption("56000");
            comboPortSpeed.AddOption("38400");
            comboPortSpeed.AddOption("19200");
            comboPortSpeed.AddOption("14400");
            comboPortSpeed.AddOption("9600");
            comboPortSpeed.Value = "115200";
            comboPortSpeed.CSS.Box.Width = "100px";
            comboPortSpeed.CSSUpdate();
            
            comboPortSpeed.InputBox.CSS.Box.Width = "100px";
            comboPortSpeed.InputBox.CSS.Box.Height = "30px";
            comboPortSpeed.InputBox.CSSUpdate();

            return comboPortSpeed;
        }

        /// <summary>
        /// These option strings must match the case labels in createSerialPortConfig exactly, or
        /// the choice maps to Handshake.None.
        /// </summary>
        private OzGPC_ComboBox createPortHandshakeCombo()
        {
            comboPortHandshake = new OzGPC_ComboBox("Handshake");
            comboPortHandshake.AddOption("None");
            comboPortHandshake.AddOption("XOnXOff");
            comboPortHandshake.AddOption("RequestToSend");
            comboPortHandshake.AddOption("RequestToSendXOnXOff");
            comboPortHandshake.Value = "None";
            comboPortHandshake.CSS.Box.Width = "100px";
            comboPortHandshake.CSSUpdate();
            return comboPortHandshake;
        }

        /// <summary>
        /// Builds the outgoing text area beside an action column with Send, Add CR/LF, Trim and
        /// Hex, added in that order.
        /// </summary>
        private OzGPC createDataOutContainer()
        {
            _textAreaDataOut = new OzGPC_TextArea("PortInput", "", "", 6, 35, 340, true);
            _textAreaDataOut.CSS.Box.Width = "100%";
            _textAreaDataOut.CSS.Text.FontSize = "20px";
            _textAreaDataOut.CSS.Text.FontFamily = "Courier";
            _textAreaDataOut.CSSUpdate();


            var l_moreActions = new OzGPC_List();
            l_moreActions.CSS.Box.Width = "140px";
            l_moreActions.CSS.Box.PaddingLeft = "10px";
            l_moreActions.CSS.Box.PaddingTop = "10px";
            l_moreActions.CSS.Background.ColorStr = "#cccdce";
            l_moreActions.CSSUpdate();
            l_moreActions.Add(createButtonSend());
            l_moreActions.Add(createInputCRLF());
            l_moreActions.Add(createInputTrim());
            l_moreActions.Add(createHexOutput());


            var l_inputContainer = new OzGPC_List();
            l_inputContainer.Orientation = OzListItemType.Horizontal;
            l_inputContainer.Add(_textAreaDataOut);
            l_inputContainer.Add(l_moreActions);
            return l_inputContainer;        
        }

        private OzGPC createInputTrim()
        {
            _checkboxTrim = new OzGPC_CheckBox("Trim");
            // Trim starts checked, so leading and trailing whitespace is removed from plain-text
            // sends by default.
            _checkboxTrim.Checked = true;
            var l_label = new OzGPC_Label("Trim");
            var l_container = new OzGPC_List();
            l_container.Orientation = OzListItemType.Horizontal;
            l_container.ItemDistance = "5px";
            l_container.AddItems(_checkboxTrim, l_label);

            return l_container;
        }

        private OzGPC createInputCRLF()
        {
            _checkboxCrLf = new OzGPC_CheckBox("CrLf");
            // CR/LF appending starts checked, so plain text is sent with a trailing \r\n by
            // default.
            _checkboxCrLf.Checked = true;
            var l_label = new OzGPC_Label("Add CR/LF");
            var l_container = new OzGPC_List();
            l_container.Orientation = OzListItemType.Horizontal;
            l_container.ItemDistance = "5px";
            l_container.AddItems(_checkboxCrLf, l_label);

            return l_container;
        }

        private OzGPC createHexOutput()
        {
            _checkboxHexOutput = new OzGPC_CheckBox("HexInput");
            // Hex sending starts off. When it is on, it overrides Trim and Add CR/LF in
            // buttonSendClick.
            _checkboxHexOutput.Checked = false;
            var l_label = new OzGPC_Label("Hex");
            var l_container = new OzGPC_List();
            l_container.Orientation = OzListItemType.Horizontal;
            l_container.ItemDistance = "5px";
            l_container.AddItems(_checkboxHexOutput, l_label);

            return l_container;
        }

        private OzGPC createButtonSend()
        {
            _buttonSend = new OzGPC_Button("Send");
            _buttonSend.AddClass("OzBlueControlButton OzControlButton");
            _buttonSend.JS.OnClick += buttonSendClick;
            return _buttonSend;
        }

        /// <summary>
        /// Does nothing without an open port, and logs the raw text with "&lt;--" before any
        /// change. In hex mode the text is trimmed and decoded by CyneTraStrings.FromHexString, and
        /// the Trim and CR/LF boxes are ignored. Otherwise, with both boxes checked, "  hello  "
        /// becomes "hello\r\n". The final string is converted to bytes and sent as one OzPDUString.
        /// </summary>
        private void buttonSendClick(object sender, OzAjaxUpdateArgs e)
        {
            if (port == null)
                return;

            string l_data = _textAreaDataOut.Value;
            OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "<--", l_data, false, false);

            if (_checkboxHexOutput.Checked)
            {
                l_data = l_data.Trim();
                l_data = CyneTraStrings.FromHexString(l_data);
            }
            else
            {
                if (_checkboxTrim.Checked)
                    l_data = l_data.Trim();

                if (_checkboxCrLf.Checked)
                    l_data = CyneTraStrings.Append(l_data, "\r\n");
            }

            OzPDUString l_pdu = new OzPDUString(CyneTraStrings.StringToByteArray(l_data));
            port.SendData(l_pdu);
        }

        /// <summary>
        /// Returns early while Connect is disabled, then repeats the check under a lock on the
        /// button. A second click arriving during the first one therefore sees the disabled button
        /// and returns.
        /// </summary>
        private void openConnectionAndWireupEvents()
        {
            if (buttonConnect.Enabled == false)
                return;

            lock (buttonConnect)
            {
                if (buttonConnect.Enabled == false)
                    return;

                // Closing a previous port re-enables Connect through Port_OnDisconnected, which is
                // why disableConnectButton comes after this step.
                if (port != null)
                    closeConnectionAndWiredownEvents();
                disableConnectButton();
                
                var config = createSerialPortConfig();
                OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "Connecting to port " + config.Name + "; Speed:" + config.BaudRate + "; Hanshake:" + config.HandShake.ToString());

                port = OzSerialPortFactory.CreateSerialInstance(config);
                // Handlers are attached before Connect is called, so a connect event or early data
                // arriving during Connect reaches this page.
                port.OnDataReceived += Port_OnDataReceived;
                port.OnConnected += Port_OnConnected;
                port.OnDisconnected += Port_OnDisconnected;
                port.Connect();
            }
        }

        /// <summary>
        /// Resets the buttons through Port_OnDisconnected before the null check, so Dispose on a
        /// page that never connected only resets the buttons and logs.
        /// </summary>
        private void closeConnectionAndWiredownEvents()
        {
            OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "Closing connection to port.");
            Port_OnDisconnected(this, null);

            if (port == null)
                return;
            // Handlers are removed before Disconnect, so the port's own disconnect event no longer
            // reaches this page. The port is then disposed and the field cleared, so Send stops.
            port.OnConnected -= Port_OnConnected;
            port.OnDisconnected -= Port_OnDisconnected;
            port.OnDataReceived -= Port_OnDataReceived;
            port.Disconnect();
            port.Dispose();
            port = null;
        }

        private void disableConnectButton()
        {
            buttonConnect.Enabled = false;
            buttonConnect.Refresh();
        }

        /// <summary>
        /// sender and e are not used, which lets the constructor and
        /// closeConnectionAndWiredownEvents call this with null arguments.
        /// </summary>
        private void Port_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "Disconnected from port.");
            buttonConnect.Enabled = true;
            buttonConnect.Refresh();
            buttonDisconnect.Enabled = false;
            buttonDisconnect.Refresh();

        }

        /// <summary>
        /// Connect stays disabled and Disconnect becomes enabled once the port reports a
        /// connection. Between a Connect click and this event, both buttons are disabled.
        /// </summary>
        private void Port_OnConnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(OzAppTerminal.Instance.LogSource, LogLevel.Info, "Connected to port.");
            disableConnectButton();
            buttonDisconnect.Enabled = true;
            buttonDisconnect.Refresh();

        }

        /// <summary>
        /// IsDisposed is checked before and again inside the SYNC lock, so the port is closed only
        /// once. The port is closed and its handlers detached before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                closeConnectionAndWiredownEvents();
                base.Dispose();
            }
        }

    }
}
