/*
 * Provides two serial port kinds with no hardware behind them. OzSerialPortGUI loops data through
 * a web Chat tab: data sent down the port is shown in the tab's response list, and text submitted
 * in the tab is passed up as received data. Connecting subscribes to the tab's event and registers
 * the port with OzSerialPortFactory; disconnecting undoes both. OzSerialStdIO starts the
 * executable named in its OzConfigOfSerialPortProcessStdIO config and writes sent strings to the
 * process's standard input. A background worker reads the process's standard output and passes
 * each newline-terminated line up; when that reader ends, the port kills the process if it is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("GUI serial port", ShortName="GUI serial")]
	[OzA_Icon("serial_gui.svg", Mini16x16="serial_ports_top_menu.svg")]
	[DataContract(Name = "OzSerialPortGUI", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "This is a GUI serial port in your system. It allows you to communicate with the system from the Graphical User Interface (GUI). It is similuar to a null modem.")]
	[OzA_Description("This is a GUI serial port in your system.")]
	public class OzSerialPortGUI : OzP, IOzConfigProvider, IOzTabpageProvider , IOzSerialPort , IOzConnectionManagement , IOzLogSource
    {
		/// <summary>
		/// Created in PerformInitLoadedOrCreated. PerformConnect, PerformSendData and the Chat tab
		/// all dereference it, so they depend on that init step having run first.
		/// </summary>
		private OzGPC_VirtualSerialGUI serialGUI;
	
		/// <summary>
		/// Data sent down to this port goes nowhere else: it is appended as a label to the Chat
		/// tab's response list, and the call reports OK with an empty reference.
		/// </summary>
		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			serialGUI.displayIncomingDataFromDeviceAttached(data);
			transferReferenceIDorErrorMessage = "";
			return OzProcResult.OK;
		}

		/// <summary>
		/// Attached in PerformConnect. Text submitted in the Chat tab arrives here as a PDU and is
		/// passed up as if the attached device had sent it.
		/// </summary>
		private void GUI_OnSendDataToAttachedDevice(object sender, OzPDUTransferEventArgs e)
		{
			PerformDataReceivedOnThread(e.PDU);
		}

		private void constructSerialGUIGPC()
		{
			serialGUI = new OzGPC_VirtualSerialGUI(this);
		}

		#region GPCs, etc.

		#region Configure

		#region  Connection

		[OzA_Details_ControlTable("Connected", Type = typeof(OzGPC_Container), Section = "Connection")]
		public OzGPC ConnectionState_GPC
		{
			// A new control is built on every read: a "Not available" label when there is no
			// connection mode, otherwise a connect switch. With ConnectionMode as overridden in
			// this class returning Push, the switch is what gets built.
			get
			{
				if (ConnectionMode == OzConnectionMode.None)
				{
					return new OzGPC_Label("Not available");
				}

				return new OzGPC_ConnectionConnectSwitch(this, new OzGPC_MessageBox("", "", OzMessageBoxType.Ok));
			}

		}

		#endregion



		#endregion

		#region Tabpages

		public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			
			// The base result is not used; a fresh list is built instead.
			base.GetTabs(r);
			List<OzProvidedTabPage> pages = new List<OzProvidedTabPage>();
			// Tab order is an optional Test tab first (only if the port implements
			// IOzTestFormProvider), then Configure, Events and Chat.
			if (this is IOzTestFormProvider)
			{
				OzProvidedTabPage testTab = OzGPC_EntityDetails.createTab_Test(this as IOzTestFormProvider);
				pages.Add(testTab);
			}
			OzProvidedTabPage configTab = OzGPC_EntityDetails.createTab_Configure(this);
			OzProvidedTabPage logTab = OzGPC_EntityDetails.createTab_Events(this);
			OzProvidedTabPage tabGuiSerial = createTabpageGuiSerial();
			pages.Add(configTab);
			pages.Add(logTab);
			pages.Add(tabGuiSerial);
			return pages;
		}

		protected OzProvidedTabPage createTabpageGuiSerial()
		{
			// The Chat tab shows the serialGUI control and is visible to admins only.
			var tabPage = new OzProvidedTabPage
				 (
				  "Chat",
				  serialGUI,
				"MessageSettings_top_menu.svg",
				OzVisibility.AdminOnly,
				"OzRedControlButton OzControlButton",
				true
				 );
			return tabPage;
		}

		#endregion

		#endregion


		#region Constructors

		public OzSerialPortGUI()
			: base("P:SerialPortGUI")
		{ }

		/// <summary>
		/// The second argument embeds the config name; for example, a config named COM9 gives
		/// "P:SerialPortGUI (COM9)".
		/// </summary>
		public OzSerialPortGUI(OzConf_P conf)
			:
			base(conf, "P:SerialPortGUI (" + conf.Name + ")")
		{ }

		#endregion

		#region Overrides

		/// <summary>
		/// Runs when the port is loaded or created, and builds the Chat control that connecting and
		/// sending rely on.
		/// </summary>
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			constructSerialGUIGPC();
			LogFormatter = new OzLogFormatter_PlainText();
		}

		public override OzConnectionMode ConnectionMode
		{
			get { return OzConnectionMode.Push ; }
		}

		protected override OzConf_P CreateDefaultConfig()
		{
			// The default config and IsSupportedConfig both use OzConfigOfSerialPortGUI, which
			// carries no settings of its own.
			return new OzConfigOfSerialPortGUI();
		}

		public override bool IsSupportedConfig(OzConf_P conf)
		{
			return (conf is OzConfigOfSerialPortGUI);
		}

		protected override bool IsConfigRequiredForConnection()
		{
			return true;
		}

		/// <summary>
		/// Always reports Enabled and ignores assignments, so this property cannot switch the port
		/// off.
		/// </summary>
		public override OzEnabledType Enabled
		{
			get
			{
				return OzEnabledType.Enabled;
			}
			set
			{

			}
		}

		#endregion

		
		#region Properties

		#region IOzEntity

		[OzA_NiceTypeName("Name")]
		[OzA_Details_ControlTable(Name = "Port name", Label = "Port name", Section = "Connection")]
		[OzA_Form("Name", Type = typeof(OzGPC_Label), Label = "Serial port name", GroupBox = "Identification", TabPage = "General", Description="This is the name of the serial port in the system")]
		[OzA_List("Port name")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// The Chat handler is subscribed before the port is registered with the factory.
		/// Connecting always reports Connected.
		/// </summary>
		protected override OzConnectionState PerformConnect()
		{
			serialGUI.OnDataFromVirtDev += GUI_OnSendDataToAttachedDevice;
			OzSerialPortFactory.RegisterPort(this);
			return OzConnectionState.Connected;
		}

		/// <summary>
		/// Reverses PerformConnect: the port is unregistered from the factory, then the Chat
		/// handler is detached so submissions stop reaching it.
		/// </summary>
		protected override void PerformDisconnect()
		{
			OzSerialPortFactory.UnRegisterPort(this);
			serialGUI.OnDataFromVirtDev -= GUI_OnSendDataToAttachedDevice;
		}

		#region IOzSerialPort Members

		[DataMember]
		public string PortProtocolName { get; set; }
		private OzP _portProtocol;

		/// <summary>
		/// While no protocol object has been set, the getter falls back to the port itself, so it
		/// never returns null. Assigning null restores that fallback.
		/// </summary>
		public OzP PortProtocol
		{
			get
			{
				if (_portProtocol != null)
				{
					return _portProtocol;
				}
				return this;
			}
			set
			{
				_portProtocol = value;
			}
		}

		[DataMember]
		[OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol",
		 Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]

		public virtual bool ConnectOnStartup { get; set; }

		
		/// <summary>
		/// Returns the port itself, so the details column refers to this same instance.
		/// </summary>
		public IOzSerialPort DetailsButton { get { return this; } }

		#endregion
	}

	[OzA_NiceTypeName("Serial StdIO Config")]
	[DataContract(Name="OzConfigOfSerialPortProcessStdIOg", Namespace="Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Please provide the settings for the virtual serial port created for a process std io.")]
	public class OzConfigOfSerialPortProcessStdIO : OzConf_P
	{
		[OzA_Form("ExeFile", Label = "Exe path", Type = typeof(OzGPC_TextBox), CSSStyle = "width: 350px",
			Description = "Please provide the full path of the executable. This file will be started and it's standard input/ouput will be captured.", 
			GroupBox = "File to execute", TabPage = "General")]
		[DataMember]
		public string ExeFile { get; set; }

		public OzConfigOfSerialPortProcessStdIO()
		{
		}

		/// <summary>
		/// portName goes to the base config; exeFile is stored as given.
		/// </summary>
		public OzConfigOfSerialPortProcessStdIO(string portName, string exeFile)
			: base(portName)
		{
			ExeFile = exeFile;
		}
	}

	[OzA_NiceTypeName("Std IO serial port", ShortName="StdIO serial")]
	[OzA_Icon("serial_stdio.svg", Mini16x16="serial_ports_top_menu.svg")]
	[DataContract(Name = "OzSerialPortProcessStdIO", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "This is an Std IO serial port. It allows you to start a system process and use it's standard IO as a serial connection.")]
	[OzA_Description("This is a Std IO serial port in your system.")]
	public class OzSerialStdIO : OzP, IOzSerialPort, IOzConnectionManagement, IOzLogSource
	{
		public const string SerialStdIO_icon = "serial_stdio.svg";
		private bool _connectOnStartup;

		public override OzConnectionMode ConnectionMode
		{
			get { return OzConnectionMode.Push; }
		}

		/// <summary>
		/// Assigned only when PerformConnect finds the executable; it stays null otherwise, which
		/// is why PerformDisconnect tests it.
		/// </summary>
		protected System.Diagnostics.Process proc;

		public OzSerialStdIO()
			: base("P:SerialStdIO")
		{ }

		public OzSerialStdIO(OzConf_P acc)
			:
			base(acc, "P:SerialStdIO (" + acc.Name + ")")
		{ }

		/// <summary>
		/// Tested before each character read. Setting it ends the reader loop only after the
		/// current blocking Read returns.
		/// </summary>
		public bool StopRequest = false;

		#region IOzSerialPort Members

		[OzA_NiceTypeName("Name")]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Serial port name", GroupBox = "Identification", TabPage = "General", Description = "This is the name of the serial port in the system")]
		[OzA_List("Port name")]
		[DataMember]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		[OzA_Form("ProcessConfig")]
		[DataMember]
		public new OzConfigOfSerialPortProcessStdIO Config
		{
			get
			{
				return (OzConfigOfSerialPortProcessStdIO)base.Config;
			}
			set
			{
				base.Config = value;
			}
		}

		[OzA_List("PortProtocol")]
		[DataMember]
		public string PortProtocolName { get; set; }
		public OzP PortProtocol { get; set; }

		[OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol",
		 Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]
		[DataMember]
		public virtual bool ConnectOnStartup { get { return _connectOnStartup; } set { _connectOnStartup = value; } }


		public override bool IsSupportedConfig(OzConf_P account)
		{
			return (account is OzConfigOfSerialPortProcessStdIO);
		}

		/// <summary>
		/// Only string PDUs are accepted from layers above, matching the casts in PerformSendData.
		/// </summary>
		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			return (data is OzPDUString);
		}

		#endregion

		protected override OzConf_P CreateDefaultConfig()
		{
			return new OzConfigOfSerialPortProcessStdIO();
		}

		protected override bool IsConfigRequiredForConnection()
		{
			return true;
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
		/// Starts the executable with no arguments, no shell and no window, redirecting stdin and
		/// stdout for PerformSendData and the reader. If the file is missing, this is logged as
		/// critical and the port stays Disconnected without proc being set.
		/// </summary>
		protected override OzConnectionState PerformConnect()
		{
			if (System.IO.File.Exists(Config.ExeFile))
			{
				proc = new System.Diagnostics.Process()
				{
					StartInfo = new System.Diagnostics.ProcessStartInfo
					{
						FileName = Config.ExeFile,
						Arguments = "",
						UseShellExecute = false,
						RedirectStandardOutput = true,
						RedirectStandardInput = true,
						CreateNoWindow = true
					}
				};
				proc.Start();
				OzLogger.Log(M.LogSource, LogLevel.Debug, "Process started: '" + Config.ExeFile + "'.");
				readInputInBackground();
				return OzConnectionState.Connected;
			}
			OzLogger.Log(M.LogSource, LogLevel.Critical, "Cannot start process: '" + Config.ExeFile + "'. Reason: File does not exist");
			return OzConnectionState.Disconnected;
		}

		private void readInputInBackground()
		{
			// The completion handler disconnects the port, so the process is killed whenever
			// reading ends: at end of stream, on StopRequest, or if the read loop throws, since
			// BackgroundWorker still raises RunWorkerCompleted in that case.
			var bgw = new System.ComponentModel.BackgroundWorker() { WorkerReportsProgress = true};
			bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(readStandardIO);
			bgw.RunWorkerCompleted += disconnected;
			bgw.RunWorkerAsync();
		}

		/// <summary>
		/// Reads one character at a time and accumulates a line. The full line, newline included,
		/// is passed up; only the logged copy is trimmed. For example, output "OK\r\n" is delivered
		/// as "OK\r\n" and logged as "OK\r".
		/// </summary>
		private void readStandardIO(object o, System.ComponentModel.DoWorkEventArgs args)
		{
			OzLogger.Log(M.LogSource, LogLevel.Debug, "Waiting for data...'");
			string recv = string.Empty;
			while (!StopRequest)
			{
				int value = proc.StandardOutput.Read();
				// Read returns -1 when the process closes its output. Any partial line still in
				// recv without a trailing newline is not delivered.
				if (value < 0)
				{
					break;
				}
				char ch = (char)value;
				recv += ch.ToString();
				if (recv.EndsWith("\n"))
				{
					performDataReceived(recv);
					recv = recv.TrimEnd('\n');
					OzLogger.Log(M.LogSource, LogLevel.Debug, "Data: '" + recv + "'");
					recv = string.Empty;
				}
			}
		}

		/// <summary>
		/// Runs when the background reader finishes, whatever the reason.
		/// </summary>
		private void disconnected(object o, System.ComponentModel.RunWorkerCompletedEventArgs args)
		{
			PerformDisconnect();
		}

		/// <summary>
		/// The kill happens only if a process was started and is still running; proc itself is left
		/// assigned.
		/// </summary>
		protected override void PerformDisconnect()
		{
			if (proc != null && !proc.HasExited)
			{
				proc.Kill();
			}
		}

		/// <summary>
		/// The line is logged only when the config allows communication logging, then wrapped in a
		/// string PDU and handed up on the receive path.
		/// </summary>
		private void performDataReceived(string data)
		{
			if (Config.CanLogCommunication)
			{
				OzLogger.Log(M.LogSource, LogLevel.Debug, "-> ", data);
			}
			OzPDUString pdu = new OzPDUString(data);
			PerformDataReceivedOnThread(pdu);
		}

		/// <summary>
		/// Writes the PDU's string form to the process's standard input with no newline added, so
		/// any line terminator must already be in the data. A non-string PDU or a failed write,
		/// including proc being null, is caught and returned as Error with the message.
		/// </summary>
		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			var args = new OzPDUTransferEventArgs(data);
			try
			{
				if (Config.CanLogCommunication)
				{
					OzLogger.Log(M.LogSource, LogLevel.Debug, "<- ", ((OzPDUString)data).ToString());
				}
				proc.StandardInput.Write(((OzPDUString)data).ToString());
			}
			catch (Exception ex)
			{
				transferReferenceIDorErrorMessage = "Virtual port experienced an exception while calling proc.StandardInput.Write. " + ex.Message;
				OzLogger.Log(M.LogSource, LogLevel.Error, transferReferenceIDorErrorMessage);
				return OzProcResult.Error;
			}
			transferReferenceIDorErrorMessage = "";
			return OzProcResult.OK;
		}
	}
}
