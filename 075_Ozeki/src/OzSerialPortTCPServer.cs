/*
 * Defines serial ports backed by network servers, plus the selector listing every serial port
 * kind. OzSerialPortTCPServer and OzSerialPortUDPServer mirror each other. On connect, each
 * subscribes to its server base's client-connecting event. Every accepted client's connection
 * handler is registered with OzSerialPortFactory as a port of its own, and unregistered when that
 * handler disconnects. Both default to listening on port 9854. OzGPC_EntityTypeSelector_Serial
 * registers the six serial port types offered when a port is created.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("TCP serial port", ShortName = "TCP serial")]
	[OzA_Icon("serial_tcp.svg", Mini16x16 = "serial_ports_top_menu.svg")]
	[DataContract(Name = "OzSerialPortTCPServer", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "This is a TCP serial port. It accepts incoming TCP/IP connections, and lets you use remote devices.")]
	[OzA_Description("This is a TCP serial port in your system.")]
	public class OzSerialPortTCPServer : OzP_TCPServer, IOzSerialPort, IOzConnectionManagement, IOzLogSource
	{
		public const string SerialTCP_icon = "serial_tcp.svg";

		[OzA_NiceTypeName("Name")]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Serial port name", GroupBox = "Identification", TabPage = "General", Description="This is the name of the serial port in the system")]
		[OzA_List("Port name")]
		[DataMember]
		public override string Name { get; set; }

	
		#region IOzSerialPort Members

		[OzA_List("PortProtocol")]
		[DataMember]
		public string PortProtocolName { get; set; }
		public OzP PortProtocol { get; set; }
		private bool _connectOnStartup;

		[OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol",
			 Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]
		[DataMember]
		public virtual bool ConnectOnStartup { get { return _connectOnStartup; } set { _connectOnStartup = value; } }


		/// <summary>
		/// Always true; assignments are ignored.
		/// </summary>
		public bool ConnectionState
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		[OzA_Form("SerialConfig", GroupBox = "TCP server port", TabPage = "General")]
		[DataMember]
		public OzConf_P_Server Configuration
		{
			// Typed view of Config for the form. The cast throws if Config holds a different type.
			get
			{
				return (OzConf_P_Server)this.Config;
			}
			set
			{
				base.Config = value;
			}
		}


		#endregion
		public OzSerialPortTCPServer()
		{ }

		public OzSerialPortTCPServer(OzConf_P acc)
			: base(acc)
		{ }

		protected override OzConnectionState PerformConnect()
		{
			// The handler is attached before the base connect runs, so no client event raised from
			// then on is missed.
			OnTCPClientConnecting += OzSerialPortTCPServer_OnTCPClientConnecting;
			return base.PerformConnect();
		}

		protected override void PerformDisconnect()
		{
			// The base disconnect is called here, as in the UDP port.
			OnTCPClientConnecting -= OzSerialPortTCPServer_OnTCPClientConnecting;
			base.PerformDisconnect();
		}

		/// <summary>
		/// Clears ContinueConnecting and gives the client's connection handler a plain-text log
		/// formatter. The handler is then registered with the factory as its own serial port, and
		/// its disconnect is watched so the registration can be removed.
		/// </summary>
		private void OzSerialPortTCPServer_OnTCPClientConnecting(object sender, OzClientConnectingArgs e)
		{
			e.ContinueConnecting = false;
			e.ConnHandler.LogFormatter = new OzLogFormatter_PlainText();
			e.ConnHandler.OnDisconnected += TCPClient_OnDisconnected;
			OzSerialPortFactory.RegisterPort(e.ConnHandler);
		}

		/// <summary>
		/// The handler unhooks itself before unregistering, so a repeated disconnect event cannot
		/// unregister the same handler twice. The cast to OzP throws if the handler is not one.
		/// </summary>
		private void TCPClient_OnDisconnected(object sender, OzConnEventArgs e)
		{
			e.ConnHandler.OnDisconnected -= TCPClient_OnDisconnected;
			OzSerialPortFactory.UnRegisterPort((OzP)e.ConnHandler);
		}

		protected override OzConf_P CreateDefaultConfig()
		{
			// New TCP serial ports listen on 9854 unless configured otherwise.
			return new OzConf_P_Server() { ListenPort = 9854 };
		}

		public IOzSerialPort DetailsButton
		{
			get
			{
				return this;
			}
		}
	}

	[OzA_NiceTypeName("UDP serial port", ShortName="UDP serial")]
	[OzA_Icon("serial_udp.svg", Mini16x16="serial_ports_top_menu.svg")]
	[DataContract(Name = "OzSerialPortTCPServer", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "This is an UDP serial port in your system. It accepts incoming UDP/IP connections, and lets you use remote devices.")]
	[OzA_Description("This is a UDP serial port in your system.")]
	public class OzSerialPortUDPServer : OzP_UDPServer, IOzSerialPort, IOzConnectionManagement, IOzLogSource
	{
		public const string SerialUDP_icon = "serial_udp.svg";

		[OzA_NiceTypeName("Name")]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Serial port name", GroupBox = "Identification", TabPage = "General", Description="This is the name of the serial port in the system")]
		[OzA_List("Port name")]
		[DataMember]
		public override string Name { get; set; }

	
		#region IOzSerialPort Members

		[OzA_List("PortProtocol")]
		[DataMember]
		public string PortProtocolName { get; set; }
		public OzP PortProtocol { get; set; }
		private bool _connectOnStartup;

		[OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol",
			 Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]
		[DataMember]
		public virtual bool ConnectOnStartup { get { return _connectOnStartup; } set { _connectOnStartup = value; } }


		public bool ConnectionState
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		[OzA_Form("SerialConfig", GroupBox = "TCP server port", TabPage = "General")]
		[DataMember]
		public OzConf_P_Server Configuration
		{
			get
			{
				return (OzConf_P_Server)this.Config;
			}
			set
			{
				base.Config = value;
			}
		}


		#endregion
		public OzSerialPortUDPServer()
		{ }

		public OzSerialPortUDPServer(OzConf_P acc)
			: base(acc)
		{ }

		/// <summary>
		/// Only forwards to the base check.
		/// </summary>
		public override bool IsSupportedConfig(OzConf_P account)
		{
			return base.IsSupportedConfig(account);
		}


	

		protected override OzConnectionState PerformConnect()
		{
			// As in the TCP port, the client handler is attached before the base connect runs.
			OnUDPClientConnecting += OzSerialPortTCPServer_OnTCPClientConnecting;
			return base.PerformConnect();
		}

		protected override void PerformDisconnect()
		{
			OnUDPClientConnecting -= OzSerialPortTCPServer_OnTCPClientConnecting;
			// As in the TCP port, the base disconnect also runs.
			base.PerformDisconnect();
		}

		/// <summary>
		/// Same steps as the TCP handler. Each UDP client's connection handler gets a plain-text
		/// formatter and its own factory registration, which UDPClient_OnDisconnected removes.
		/// </summary>
		private void OzSerialPortTCPServer_OnTCPClientConnecting(object sender, OzClientConnectingArgs e)
		{
			e.ContinueConnecting = false;
			e.ConnHandler.LogFormatter = new OzLogFormatter_PlainText();
			e.ConnHandler.OnDisconnected += UDPClient_OnDisconnected;
			OzSerialPortFactory.RegisterPort(e.ConnHandler);
		}

		private void UDPClient_OnDisconnected(object sender, OzConnEventArgs e)
		{
			e.ConnHandler.OnDisconnected -= UDPClient_OnDisconnected;
			OzSerialPortFactory.UnRegisterPort((OzP)e.ConnHandler);
		}

		protected override OzConf_P CreateDefaultConfig()
		{
			// New UDP serial ports also default to listening on 9854.
			return new OzConf_P_Server() { ListenPort = 9854 };
		}

		public IOzSerialPort DetailsButton
		{
			get
			{
				return this;
			}
		}
	}

	[OzA_FormHeader(DescriptionLabel = "Please select the type of serial port you wish to create.")]
	public class OzGPC_EntityTypeSelector_Serial : OzTypeSelector_Reg<IOzSerialPort>
	{
		/// <summary>
		/// Offers these six types as choices for a new serial port, then calls the base
		/// registration.
		/// </summary>
		protected override void RegisterChildTypes()
		{
			base.RegisterChildEntityType(typeof(OzSerialPort));
			base.RegisterChildEntityType(typeof(OzSerialPortVirtual));
			base.RegisterChildEntityType(typeof(OzSerialPortGUI));
			base.RegisterChildEntityType(typeof(OzSerialPortTCPServer));
			base.RegisterChildEntityType(typeof(OzSerialPortUDPServer));
			base.RegisterChildEntityType(typeof(OzSerialStdIO));
			base.RegisterChildTypes();
		}
	}
}
