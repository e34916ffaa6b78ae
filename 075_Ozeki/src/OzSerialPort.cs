/*
 * Wraps a System.IO.Ports.SerialPort as a connectable object whose settings come from an
 * OzConfigOfSerialPort. PerformConnect opens the port under _portAccessLock, applies the
 * configured framing and timeouts, raises DTR and then attaches a receiver: the DataReceived event
 * normally, or a polling thread on Mono. Received bytes are wrapped in OzPDUString and passed on
 * through PerformDataReceivedOnThread. PerformSendData writes byte arrays or OzPDU bytes, in
 * 64-byte chunks when SlowModem is set. Closing detaches the receiver, discards the buffers,
 * disposes the port and stamps _lastClosed, which ClosePort uses to wait before a reopen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// This class represents a hardware serial communication device.
	/// </summary>
	[OzA_NiceTypeName("Hardware serial port", ShortName = "HW serial")]
	[OzA_Icon("serial_usb.svg", Mini16x16 = "serial_ports_top_menu.svg")]
	[DataContractAttribute(Name = "OzSerialPort", Namespace = "Ozeki")]
	[OzA_Description("A hardware serial port can be an RS232, a USB or a modem port or a port created by a driver.")]
	[OzA_FormHeader(DescriptionLabel = "This is a hardware serial port in your system. It can be a physical RS232 port, an USB serial, a modem port or a serial port created by a driver.")]
	[KnownType(typeof(OzConfigOfSerialPort))]
	public class OzSerialPort : OzP, IOzSerialPort, IOzConnectionManagement, IOzLogSource, IOzTabpageProvider, IOzConfigProvider
	{
		public const string SerialPort_icon = "serial_usb.svg";

		#region variables
		/// <summary>
		/// Serializes open, close and send. It is created in PerformInitLoadedOrCreated, so those
		/// calls need that initialization to have run first.
		/// </summary>
		private object _portAccessLock;
		/// <summary>
		/// When null, PortProtocol returns this port itself.
		/// </summary>
		private OzP _portProtocol;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first ClosePort sees a huge gap and does not sleep.
		/// </summary>
		private DateTime _lastClosed;
		/// <summary>
		/// Null whenever the port is closed or failed to open; send and close check for this.
		/// </summary>
		private System.IO.Ports.SerialPort _com;
		/// <summary>
		/// Milliseconds that ClosePort sleeps when the last close was under 4 s ago; it is set to
		/// 4000 at initialization.
		/// </summary>
		public int ReconnectGap;
		/// <summary>
		/// Used only on Mono, where PortReader polls instead of relying on the DataReceived event.
		/// </summary>
		private Thread _portReaderThread;
		#endregion variables

		/// <summary>
		/// We assume that all object types may be sent to the ports, the protocol handler may not support all kinds of data though.
		/// </summary>
		/// <param name="data">any type of object</param>
		/// <returns>always returns true</returns>
		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			return true;
		}



		#region PortProtocolName property
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Details_ControlTable(Name = "Protocol", Label = "Protocol", Section = "Connection")]
		[OzA_List("PortProtocol")]
		public string PortProtocolName { get; set; }
		#endregion PortProtocolName property

		#region PortProtocol property
		/// <summary>
		/// Port protocol attached to this port.
		/// </summary>
		public OzP PortProtocol
		{
			get { return _portProtocol != null ? _portProtocol : this; }
			set
			{
				_portProtocol = value;
			}
		}
		#endregion PortProtocol property


		#region ConnectOnStartup property
		/// <summary>
		/// Connect automatically
		/// </summary>
		[DataMemberAttribute()]
    [OzA_Details_ControlTable(Name = "ConnectOnStartup", Label = "Startup", Section = "Connection", Popup = "Connect on startup")]
    [OzA_Form("ConnectOnStartup", Label = "", Order = 10000, TabPage = "General", GroupBox = "Protocol", LabelPosition = OzA.LabelPosition.After, Description = "Connect automatically when the system is started, and try to reconnect when the connection is lost.", After = "Connect on startup")]
    public virtual bool ConnectOnStartup { get; set; }
		#endregion ConnectOnStartup property

		#region ConnectionState property
		#region ConnectionState_GPC property
		[OzA_Details_ControlTable("Connected", Type = typeof(OzGPC_Container), Section = "Connection")]
		public OzGPC ConnectionState_GPC
		{
			get
			{
				// With ConnectionMode as defined in this class (ManualOnly), the connect switch
				// branch is the one taken.
				if (ConnectionMode == OzConnectionMode.Automatic)
					return new OzGPC_Label("Not available");
				return new OzGPC_ConnectionConnectSwitch(this, new OzGPC_MessageBox("", "", OzMessageBoxType.Ok));
			}
		}
		#endregion Connected property
		#endregion ConnectionState property

		#region DetailsButton property
		/// <summary>
		/// Returns the configuration button of an ozeki object.
		/// </summary>
		public IOzSerialPort DetailsButton
		{ get { return this; } }
		#endregion DetailsButton property


		#region ConnectionMode
		/// <summary>
		/// The serial port is disconnected by default
		/// </summary>
		public override OzConnectionMode ConnectionMode
		{ get { return OzConnectionMode.ManualOnly; } }

		#endregion


		/// <summary>
		/// The only check we can perform here is that the configuration inherits from the serial specific configuration.
		/// </summary>
		/// <param name="conf">any config type object</param>
		/// <returns>true if the config is serial port specific else false</returns>
		public override bool IsSupportedConfig(OzConf_P conf)
		{
			return conf is OzConfigOfSerialPort;
		}

		protected override bool IsConfigRequiredForConnection()
		{
			return false;
		}


    protected override string GetID()
    {
      // The port is identified by its configured name, so two objects with the same Name share an
      // ID.
      return Config.Name;
    }

    [OzA_NiceTypeName("Name")]
    [OzA_Details_ControlTable(Name = "Port name", Label = "Port name", Section = "Connection")]
    [OzA_Form("Name", Type = typeof(OzGPC_Label), Label = "Serial port name", GroupBox = "Identification", TabPage = "General", Description = "This is the name of the serial port in the system")]
    [OzA_List("Port name")]
    public override string Name
    {
      get { return Config.Name; }
    }

    [OzA_Form("SerialConfig", GroupBox = "Serial port", TabPage = "General")]
    public OzConfigOfSerialPort Configuration
    {
      // The cast throws InvalidCastException when Config is some other OzConf_P type;
      // IsSupportedConfig reports the same condition.
      get { return (OzConfigOfSerialPort)Config; }
    }

    protected override OzConf_P CreateDefaultConfig()
    {
      // Default config uses the /dev/ttyUSB0 name and the defaults set by OzConfigOfSerialPort's
      // constructor.
      return new OzConfigOfSerialPort();
    }

    protected override OzConnectionState PerformConnect()
    {
      // OpenPort reports every open error as false rather than throwing, so any failure maps to
      // Disconnected.
      if (OpenPort())
        return OzConnectionState.Connected;
      else
        return OzConnectionState.Disconnected;
    }

    #region OzSerialPort constructor
    public OzSerialPort() : base("P:SerialPort")
		{
		}

		/// <summary>
		/// The object name includes the port, for example "P:SerialPort (COM3)".
		/// </summary>
		public OzSerialPort(OzConf_P conf) : base(conf, "P:SerialPort (" + conf.Name + ")")
		{
		}

    #endregion OzSerialPort constructor


    #region loaded created closed


    protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
    {
      // setupLogging reads Config.Name, so Config must already be set when this runs.
      this.setupLogging();

      this._lastClosed = System.DateTime.MinValue;
      this._portAccessLock = new object();
      this.ReconnectGap = 4000;
    }

    private void setupLogging()
    {
      this.LogFormatter = new OzLogFormatter_PlainText();
      // Port traffic is kept out of the syslog and goes to its own file under SerialPorts, named
      // "Port_" plus the file-name form of the port name.
      OzSystemLogger.ExcludeFromSyslog(M.LogSource);
      OzLogConsumerFile oz_L = OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine("SerialPorts", "Port_" + CyneTraStrings.ToFileName(Config.Name)));
      OzSystemLogger.RegisterLogConsumer(LogSource, oz_L);
    }

    #endregion


    #region GetTabs
    public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
    {
      var tabs = base.GetTabs(r);

      // Both casts always succeed, because DetailsButton returns this and OzSerialPort implements
      // both interfaces, so the Configure and Events tabs are always appended.
      var config = this.DetailsButton as IOzConfigProvider;
      if (config != null)
        tabs.Add(OzGPC_EntityDetails.createTab_Configure(config));

      var log = this.DetailsButton as IOzLogSource;
      if (log != null)
        tabs.Add(OzGPC_EntityDetails.createTab_Events(log));

      return tabs;
    }
    #endregion GetTabs


    #region private bool openPort()
    /// <summary>
    /// Opens the port configured as current port for the server. Please call this method before data can be sent or received trough the port.
    /// </summary>
    /// <returns>true if the port is configured (this.Port is set to an available port name).</returns>
    public bool OpenPort()
    {
      // The lock keeps an open from overlapping a close or a send on the same object.
      lock (this._portAccessLock)
      {
        return this.openPortSafe();
      }
    }

    private bool openPortSafe()
    {
      try
      {
        return this.openPortSynchronized();
      }
      catch (Exception ex)
      {
        // Any exception clears _com, so later sends report "not connected" instead of using a
        // half-set-up port.
        this._com = null;
        OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot open com port. " + ex.Message);
        return false;
      }
    }

    private bool openPortSynchronized()
    {
      var txt = ("Opening port " + (this.Configuration.Name) + ", Speed: " + Configuration.BaudRate.ToString());
      OzLogger.Log(M.LogSource, LogLevel.Information, txt);
      // An empty name, or one that extractPortName reduces to empty, gives false without touching
      // _com.
      if (string.IsNullOrEmpty(Configuration.Name))
        return false;
      // Display names such as "USB Serial Port (COM4)" become "COM4", and unmatched names pass
      // through unchanged.
      var prtName = OzSerialPortList.extractPortName(this.Configuration.Name);
      if (string.IsNullOrEmpty(prtName)) return false;
      // An open port is closed first. Because that close has just stamped _lastClosed, ClosePort
      // always sees less than 4 s and sleeps ReconnectGap, 4000 ms by default, while still holding
      // _portAccessLock, which is re-entrant for the same thread.
      if ((_com != null) && (_com.IsOpen))
        ClosePort();
      this._com = new System.IO.Ports.SerialPort();
      this._com.PortName = prtName;
      this.setConfiguredPortDetails(_com);
      // All settings are applied before Open; an exception from Open skips DTR and the receiver
      // and ends in the catch that returns false.
      _com.Open();
      raiseDtr();
      connectDataReceiver();
      return true;
    }

    /// <summary>
    /// DTR is raised once the port is open. A pseudo-terminal (a socat link standing in for a
    /// device on Linux) has no modem lines and refuses it; such a port is used without DTR.
    /// </summary>
    private void raiseDtr()
    {
      try
      {
        _com.DtrEnable = true;
      }
      catch (System.IO.IOException ex)
      {
        OzLogger.Log(M.LogSource, LogLevel.Debug, "DTR not raised: " + ex.Message);
      }
    }

    private void setConfiguredPortDetails(System.IO.Ports.SerialPort port)
    {
      // These setters throw on out-of-range values, for example DataBits outside 5 to 8 or a
      // BaudRate of zero, and that surfaces as a failed open.
      port.BaudRate = Configuration.BaudRate;
      port.Parity = Configuration.Parity;
      port.StopBits = Configuration.StopBits;
      port.Handshake = Configuration.HandShake;
      port.DataBits = Configuration.DataBits;
      // Read and write calls time out after 2 s (DTR is raised after opening), and WriteLine ends
      // lines with CRLF.
      port.ReadTimeout = 2000;
      port.WriteTimeout = 2000;
      port.NewLine = '\r'.ToString() + '\n';
      port.ReadBufferSize = 4096;
      port.WriteBufferSize = 4096;
    }

    private void connectDataReceiver()
    {
      // The Mono path polls on a dedicated thread; elsewhere the SerialPort DataReceived event
      // drives PortDataReceived.
      if (CyneTraWindows.IsRunningOnMono())
      {
        System.Threading.ThreadStart thStart = new System.Threading.ThreadStart(this.PortReader);
        _portReaderThread = new Thread(thStart); _portReaderThread.Start();
      }
      else
        this._com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.PortDataReceived);
    }
    #endregion

    protected override void PerformDisconnect()
    {
      CloseComPort();
    }
    private void CloseComPort()
    {
      // Checked before taking the lock so that closing an already closed port returns at once;
      // closeComPortSynchronized checks again under the lock.
      if (_com == null) return;

      lock (_portAccessLock)
      {
        closeComPortSafe();
      }
    }

    private void closeComPortSafe()
    {
      try
      {
        closeComPortSynchronized();
      }
      catch (Exception ex)
      {
        OzLogger.Log(M.LogSource, LogLevel.Error, "Location: ozSerialPort/CloseComPort " + ex.Message);
      }
      // Stamped even when closing threw, so ClosePort's 4-second window still applies.
      this._lastClosed = OzDateTime.Now;
    }

    private void closeComPortSynchronized()
    {
      if (_com == null) return;

      OzLogger.Log(M.LogSource, LogLevel.Detailed, "Closing serial port.");
      // The receiver is detached first so no handler reads from a port that is being closed.
      disconnectDataReceiver();
      try
      {
        // Discard errors are ignored so that Close and Dispose still run.
        _com.DiscardInBuffer();
        _com.DiscardOutBuffer();
      }
      catch (Exception)
      {
      }
      _com.Close();
      _com.Dispose();
      // Nulling _com makes later sends fail with "not connected" and lets CloseComPort return
      // early.
      _com = null;
    }

    private void disconnectDataReceiver()
    {
      // Removing a newly built delegate works because delegate equality compares target and
      // method.
      if (!CyneTraWindows.IsRunningOnMono())
      {
        this._com.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(this.PortDataReceived);
        return;
      }
      try
      {
        // Thread.Abort can throw, for example PlatformNotSupportedException on .NET Core and
        // later, and any error is ignored; the poll loop also stops once IsOpen is false.
        if (_portReaderThread != null) _portReaderThread.Abort();
      }
      catch
      {
      }
    }

    #region ClosePort()
    /// <summary>
    /// Closes the serial communication port.
    /// </summary>
    public void ClosePort()
    {
      if (this._com != null)
      {
        if (this._com.IsOpen)
        {
          CloseComPort();
        }
      }

      // Sleeps ReconnectGap ms when the last close was under 4 s ago, even if the port was already
      // closed. For example, a close at t=0 and a call at t=1 s waits 4000 ms.
      if ((OzDateTime.Now - _lastClosed).TotalSeconds < 4)
      {
        Thread.Sleep(ReconnectGap); //to give time for the serial port handle release
      }
    }
    #endregion ClosePort()

    private void PortReader()
    {
      var isRun = true;
      // Sleeps 100 ms per pass while nothing is waiting and reads again at once when data was
      // found; the loop ends when the port closes or BytesToRead throws.
      while (isRun && (_com.IsOpen))
      {
        var btr = 0;
        try
        {
          btr = peekRead();
        }
        catch (Exception)
        {
          isRun = false;
        }
        if (btr == 0 || btr == -1)
          System.Threading.Thread.Sleep(100);
      }
    }

    private int peekRead()
    {
      var btr = _com.BytesToRead;
      if (btr > 0)
        this.PortDataReceived(this, null);
      return btr;
    }

    private void PortDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
    {
      // Every exception is logged and swallowed here, so neither the DataReceived callback nor
      // PortReader's loop sees it; PortReader's own catch only sees BytesToRead errors from
      // peekRead.
      try
      {
        int btr = _com.BytesToRead;
        var data = new byte[btr];
        _com.Read(data, 0, btr);

        var pdu = new OzPDUString(data);
        this.PerformDataReceivedOnThread(pdu);
      }
      catch (Exception ex)
      {
        OzLogger.Log(M.LogSource, LogLevel.Error, "Location: ozSerialPort/portDataDreceived " + ex.Message);
      }
    }
    #region SendPDUData(object data)
    /// <summary>
    /// Send data via the serial port
    /// </summary>
    /// <param name="data">unimportant</param>
    /// <returns>Transfer Reference ID</returns>
    protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
    {
      // The outer lock orders sends against open and close; the inner lock on _com only excludes
      // other code that locks the same SerialPort object.
      lock (this._portAccessLock)
      {
        // Without an open port the result is Failed with an explanatory message, not an exception.
        if (this._com == null)
        {
          transferReferenceIDorErrorMessage = "The serial port is not connected";
          return OzProcResult.Failed;
        }
        bool res = false;
        lock (this._com)
        {
          if (data is byte[])
          {
            res = portSendBinaryData(data as byte[]);
          }
          else
          {
            // Anything that is not a byte[] is cast to OzPDU, so callers must pass one of those
            // two types or an InvalidCastException leaves this method.
            var pdu = (OzPDU)data;
            var pdut = pdu.Bytes;
            res = portSendBinaryData(pdut);
          }
        }
        if (res)
        {
          // Success carries an empty reference ID.
          transferReferenceIDorErrorMessage = ("");
          return OzProcResult.Success;
        }
        else
        {
          transferReferenceIDorErrorMessage = "Could not write any bytes to the serial port";
          return OzProcResult.Failed;
        }
      }
    }

    private bool portSendBinaryData(byte[] data)
    {
      // A closed port returns false, which PerformSendData reports as "Could not write any bytes".
      if (!_com.IsOpen) { return false; }
      try
      {
        var sendInChunks = false;
        if (Configuration.SlowModem)
        {
          // Slow mode waits 50 ms before the first chunk, and each later chunk is preceded by 20
          // ms.
          System.Threading.Thread.Sleep(50);
          sendInChunks = true;
        }
        if (sendInChunks)
        {
          var bufferSize = 64;
          int remaining = data.Length;
          int offset = 0;
          // remaining is held at or below 64 after each chunk, so the loop always writes full 64-byte
          // chunks and the tail of 1 to 63 bytes goes out after it. Data of exactly 64 bytes is
          // one loop write with remaining then 0.
          while (remaining > bufferSize - 1)
          {
            if (offset > 0)
              System.Threading.Thread.Sleep(20);
            // For 150 bytes: 64 are written at offset 0, then after 20 ms 64 at offset 64, and
            // finally the 22-byte tail at offset 128.
            _com.Write(data, offset, bufferSize);
            offset = (offset + bufferSize);
            remaining = (data.Length - offset);
            if (remaining > bufferSize)
              remaining = bufferSize;
          }
          if (remaining > 0)
            _com.Write(data, offset, remaining);
        }
        else
          _com.Write(data, 0, data.Length);
      }
      catch(Exception e)
      {
        // Write timeouts (2000 ms) and I/O errors end here as false rather than propagating.
        OzLogger.Log(M.LogSource, LogLevel.Error, "Could not send data: " + e.Message);
        return false;
      }
      return true;
    }
    #endregion SendPDUData(object data)

    protected override void DisposeWithoutLock()
    {
      // The port is closed first, then any leftover poll thread is aborted and cleared.
      CloseComPort();
      disposePortReaderThread();
    }

    private void disposePortReaderThread()
    {
      if (_portReaderThread != null)
      {
        try
        {
          _portReaderThread.Abort();
        }
        catch
        {
        }
      }
      // Cleared even when Abort threw.
      _portReaderThread = null;
    }
  }
}
