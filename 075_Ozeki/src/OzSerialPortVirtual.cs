/*
 * Provides the in-process virtual serial port, the settings-free config of the GUI serial port,
 * and the web control behind that port's Chat tab. OzSerialPortVirtual opens nothing when
 * connecting. Data sent down to it is raised through OnDataReceivedFromPc; replies come back
 * through SendDataToPc, which encodes a line-protocol PDU, adds a newline and passes it up as
 * received string data. OzGPC_VirtualSerialGUI renders a form whose Send button raises
 * OnDataFromVirtDev with the typed text, and shows outgoing data as labels in a response list. Its
 * Dispose tears down the child controls under a lock.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Virtual serial port", ShortName="Virtual serial")]
	[OzA_Icon("serial_virtual.svg", Mini16x16="serial_ports_top_menu.svg")]
	[DataContract(Name = "OzSerialPortVirtual", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "This is a virtual serial port in your system. It is often used by device emulators, that let you work with devices as if they were physically present.")]
	[OzA_Description("This is a virtual serial port in your system.")]
	public class OzSerialPortVirtual : OzP , IOzSerialPort , IOzConnectionManagement , IOzLogSource
	{
		public const string SerialPortVirtual_icon = "serial_virtual.svg";

		[OzA_Form("PortName", Label = "Port name", TabPage = "General", GroupBox = "Port name", Type = typeof(OzGPC_TextBox),
			Description = "Please provide a name for this virtual serial port.",
			 Popup = "Select a short name without spaces. For example 'MyVirtPort1'")]
		[DataMember]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				// Setting the name also sets ID to the same value, so renaming a virtual port
				// changes its ID.
				ID = value;
				base.Name = value;
			}
		}

		#region IOzSerialPort Members

		[OzA_List("Protocol")]
		public string PortProtocolName { get; set; }
		public OzP PortProtocol { get; set; }
		private bool _connectOnStartup;

		[OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol",
			 Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]

		[DataMember]
		public virtual bool ConnectOnStartup { get { return _connectOnStartup; } set { _connectOnStartup = value; } }


		protected override OzConf_P CreateDefaultConfig()
		{
			 // ConnectOnStartup is switched on whenever a default config is created; the config
			 // itself still comes from the base.
			 ConnectOnStartup = true;
			return base.CreateDefaultConfig();
		}



		/// <summary>
		/// Always true; assignments are ignored.
		/// </summary>
		public bool ConnectionState
		{
			get {
				return true;
				}
			set
			{
			}
		}

	
		#endregion


		public OzSerialPortVirtual()
			: base("P:SerialPortVirtual")
		{ }

		public OzSerialPortVirtual(OzConf_P config)
			:
			base(config, "P:SerialPortVirtual (" + config.Name + ")")
		{ }

		/// <summary>
		/// Event to send the incoming data
		/// </summary>
		public event EventHandler<OzPDUTransferEventArgs> OnDataReceivedFromPc;

		/// <summary>
		/// Method to call the OnDataReceivedFromPC event if the attached PC has data to send
		/// </summary>
		/// <param name="data">Data to send</param>
		public void CallOnDataReceivedFromPc(object data)
		{
			OnDataReceivedFromPc.Raise(this, new OzPDUTransferEventArgs(data));
		}

		public void SendDataToPc(OzPDULineProtocol pdu)
		{
			// The encoded PDU is turned into text and a newline is appended, so each reply reaches
			// the upper layer as one newline-terminated string PDU.
			var xml = pdu.Encode();
			var c = xml.ToString() + "\n";
			if (pdu.Parameters.ContainsKey("id"))
			{
				var ID = pdu.Parameters["id"];
			}
			PerformDataReceivedOnThread(new OzPDUString(c));
		}

		public override bool IsSupportedConfig(OzConf_P account)
		{
			// Accepts OzConfigOfSerialPort, the type the configuration property below casts Config
			// to.
			return (account is OzConfigOfSerialPort);
		}

		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			return (data is OzPDUString);
		}

		protected override bool IsConfigRequiredForConnection()
		{
			return true;
		}

		protected override OzConnectionState PerformConnect()
		{
			// Nothing is opened, so connecting always succeeds.
			return OzConnectionState.Connected;
		}

		/// <summary>
		/// Data sent down is handed to OnDataReceivedFromPc subscribers. Any exception, whether
		/// from a subscriber or from the string cast when logging is on, is logged and returned as
		/// Error instead of being thrown.
		/// </summary>
		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			try
			{
				if (configuration.CanLogCommunication)
				{
					var pdu = (OzPDUString)data;
					var line = new OzPDULineProtocol();
					var src = M.LogSource;
				}

				CallOnDataReceivedFromPc(data);
			}
			catch (Exception ex)
			{
				transferReferenceIDorErrorMessage = "Virtual port experienced an exception while calling OnDataReceivedFromPC. " + ex.Message;
				OzLogger.Log(M.LogSource, LogLevel.Error, transferReferenceIDorErrorMessage);
				return OzProcResult.Error;
			}

			transferReferenceIDorErrorMessage = "";
			return OzProcResult.OK;
		}

		#region IOzSerialPort Members

		public IOzSerialPort DetailsButton
		{
			get
			{
				return this;
			}
		}

		#endregion

		/// <summary>
		/// Casts Config on every read, so it throws if Config holds another config type.
		/// </summary>
		private OzConfigOfSerialPort configuration { get { return (OzConfigOfSerialPort)Config; } }
	}

	/// <summary>
	/// Has no settings; OzSerialPortGUI checks only for this type in IsSupportedConfig.
	/// </summary>
	[DataContract(Name = "OzConfigOfSerialPortGUI", Namespace = "Ozeki")]
	public class OzConfigOfSerialPortGUI : OzConf_P
	{
		
	}


	public class OzGPC_VirtualSerialGUI : OzGPC_List
	{
		/// <summary>
		/// Raised with each submitted text. OzSerialPortGUI subscribes to it only while connected.
		/// </summary>
		public event EventHandler<OzPDUTransferEventArgs> OnDataFromVirtDev;
		private OzGPC_List _responseList;
		private OzGPC_TextArea _input;
		private OzGPC_Submit _submit;
		private OzSerialPortGUI serialPort;

		/// <summary>
		/// Builds the form: a text area preloaded with a sample line, a Newline checkbox checked by
		/// default, a Send button wired to Submit_OnSubmit, and a response list that starts empty.
		/// </summary>
		public OzGPC_VirtualSerialGUI(OzSerialPortGUI serialPort)
		{
			ColumnWidth = "180px";
			this.Add_Title("Serial Port Simulator");
			this.Add(new OzGPC_FormOpen());
			_input = new OzGPC_TextArea("InputFromVirtDev",
				"c=welcome&id=A47vvH&type=OzekiButtonController&pos=2&version=1.0.0", "", 10, 80);
			this.Add_LabeledGPC("Data from virtual device:", _input);
			var newLineCheckBox = new OzGPC_CheckBox("Newline");
			newLineCheckBox.Check(true);
			this.Add_LabeledGPC("Append new line character:", newLineCheckBox);
			_submit = new OzGPC_Submit("Send");
			_submit.JS.OnClick += Submit_OnSubmit;
			this.Add_LabeledGPC("Send Data", _submit);
			this.Add(new OzGPC_FormClose());
			_responseList = new OzGPC_List();
			this.Add_LabeledGPC("Responses:", _responseList);
		}

		/// <summary>
		/// Clearing the field first loses nothing, because the text is read from the request
		/// parameters. If the Newline box comes back as "True", a newline is appended (e.g. "abc"
		/// becomes "abc\n") before the text is raised as a string PDU.
		/// </summary>
		private void Submit_OnSubmit(object sender, OzAjaxUpdateArgs e)
		{
			_input.Value = "";
			_input.Refresh();
			var inputfromvirtdev = e.RequestParameters["InputFromVirtDev"];
			if (e.RequestParameters["Newline"] == "True")
			{
				inputfromvirtdev += "\n";
			}
			OzPDUString pdu = new OzPDUString(inputfromvirtdev);
			CallOnDataFromVirtDev(pdu);
		}

		private void CallOnDataFromVirtDev(OzManagedItem data)
		{
			OnDataFromVirtDev.Raise(this, new OzPDUTransferEventArgs(data));
		}

		/// <summary>
		/// Every call adds one more label and refreshes the list; nothing in this class removes
		/// entries.
		/// </summary>
		public void displayIncomingDataFromDeviceAttached(object data)
		{
			var receivedDataLabel = new OzGPC_Label(data.ToString());
			_responseList.Add(receivedDataLabel);
			_responseList.Refresh();
		}

		#region Dispose

		public override void Dispose()
		{
			// Double-checked: the unlocked test skips the lock when the control is already
			// disposed, and the locked test stops a thread that waited on SYNC from disposing a
			// second time.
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

				disposeInput();
				disposeSubmitButton();
				disposeResponseList();
				base.Dispose();
			}
		}

		private void disposeInput()
		{
			if (_input == null)
			{
				return;
			}
			_input.Dispose();
			_input = null;
		}

		private void disposeSubmitButton()
		{
			if (_submit == null)
			{
				return;
			}
			// The click handler is unsubscribed before disposal so the button no longer refers to
			// this control.
			if (_submit.JS != null)
			{
				_submit.JS.OnClick -= Submit_OnSubmit;
			}
			_submit.Dispose();
			_submit = null;
		}

		private void disposeResponseList()
		{
			if (_responseList == null)
			{
				return;
			}
			_responseList.Dispose();
			_responseList = null;
		}

		#endregion
	}
}
