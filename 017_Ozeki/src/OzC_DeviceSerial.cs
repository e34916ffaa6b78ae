/*
 * Serves as the base for a serial-attached device that talks a line protocol through an
 * OzDeviceManager, whose Protocol carries commands both ways. Incoming PDUs enter at
 * HandleDataReceived. A welcome line is taken by OnWelcome, which reads type and position and
 * marks the device connected; every other command goes to the DoDataReceived hook that subclasses
 * override. Outgoing commands get the device Address as their id parameter and are handed to the
 * protocol through AppendToCommandQ, AddToCommandQAsSingleton or SendUrgent, and delivery results
 * come back through HandleSubmitSuccess and HandleSubmitFailed. Reflection over the class's own
 * methods builds a help panel from table and command attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ozeki
{
  [Serializable]
  [OzA_Abstract]
  [OzA_NiceTypeName( "Arduino", ShortName = "Arduino" )]
  [OzA_Description( "Create input/output device connections. These are Ozeki Device connection. The devices are programmed for ATmega microcontrollers or Raspberry Pi 1/2/3." )]
  [OzA_Icon( "USBIcon.svg", Mini16x16 = "" )]
  [DataContract( Namespace = "Ozeki", Name = "DeviceSerial" )]
  public abstract class OzC_DeviceSerial : OzC_Chat, IOzDetectionLogProvider_C, IOzTestFormProvider, IOzChat, IOzChatFriendListMember, IOzManagedDevice
  {
    #region Public RW properties
    public bool SynchronizedTransmit = true;
    #endregion

    #region Publics
    /// <summary>
    /// Stays -1 until a welcome line carries an integer "pos" parameter.
    /// </summary>
    public int DevicePosition = -1;
    /// <summary>
    /// Set to true each time init runs.
    /// </summary>
    public bool MessagingEnabled;

    protected OzC_DeviceSerial()
    { 
    
    }

    #endregion

    #region Privates
    OzDetectionLogCache _detectionLogCache;
    /// <summary>
    /// Makes OnWelcome read the welcome parameters only once per init; init clears it, so a
    /// re-initialized device reads them again.
    /// </summary>
    bool _intializedByWelcome;
    OzDeviceManager _deviceManager;
    #endregion

    #region Interface methods
    /// <summary>
    /// Sets the manager, address and display name, then resets the welcome state through init so
    /// that the next welcome line is read afresh.
    /// </summary>
    public void InitDevice( OzDeviceManager dm, string id, string nicename )
    {
      DeviceManager = dm;
      Address = id;
      this.Name = nicename;
      init();
    }

    /// <summary>
    /// Sealed, so subclasses hook in through PerformInitLoadedOrCreated3, which runs for both
    /// loaded and newly created devices. Only a newly created device is first put in the
    /// disconnected state and re-initialized.
    /// </summary>
    protected sealed override void PerformInitLoadedOrCreated( OzCreateAction createAction )
    {
      if( createAction == OzCreateAction.Created )
      {
        CallOnDisconnected();
        init();
      }

      PerformInitLoadedOrCreated3( createAction );
    }

    protected virtual void PerformInitLoadedOrCreated3( OzCreateAction createAction )
    {
      // Just because of virtual (always invoked by parent).
    }

    /// <summary>
    /// Clearing the flag lets the next welcome line refill DeviceType and DevicePosition.
    /// </summary>
    protected virtual void init()
    {
      _intializedByWelcome = false;
      MessagingEnabled = true;
    }

    public virtual void initWithDeviceManager()
    { 
    
    }

    public event EventHandler<EventArgs> OnDeviceReady;

    public virtual void CallOnDeviceReady()
    {
      // The lambda logs any exception that Raise reports from a handler, together with its
      // message.
      OnDeviceReady.Raise( this, exception => OzLogger.Log( OzHW.LogSource, LogLevel.Error, "Error occured during OnDeviceReady event. Message: " + exception.Message ) );
    }

    public override OzProcResult In( OzMessageDeliveryTask task )
    {
      // A failure in the base handler stops processing before system messages are checked;
      // otherwise the text goes to OzMH_SystemMessages, and a failure there also returns Failed.
      if( base.In( task ) == OzProcResult.Failed ) return OzProcResult.Failed;

      string msg = task.Message.Text;

      if( OzMH_SystemMessages.In( this, msg, task.Message ) == OzProcResult.Failed ) return OzProcResult.Failed;

      return OzProcResult.OK;
    }

    protected override void CreatePowers()
    {
      base.CreatePowers();
      CreatePower( typeof( OzPowerPowerSelector ) );
      CreatePower( typeof( OzPowerEventLog ) );
      CreatePower( typeof( OzPowerSubscribers ) );
    }

    [OzA_Details_ControlTable( "DetectionLog", Section = "Log", Order = 1000, Type = typeof( OzGPC_DetectionLog ), LabelVisibility = OzVisibility.Hidden )]
    public IOzDetectionLogProvider_C DetectionLog
    {
      // The device itself is the detection log provider that the control table binds to.
      get { return this; }
    }


    // EXTENSIONS ON BASE FUNCTIONS
    public OzDetectionLogCache DetectionLogCache
    {
      get
      {
        // Created on first access and disposed in PerformUninstall.
        if ( _detectionLogCache == null )
          _detectionLogCache = new OzDetectionLogCache( this );
        return _detectionLogCache;
      }
    }

    protected override void PerformConnect()
    {
      CallOnConnected();
    }

    protected override void PerformDisconnect()
    {
      CallOnDisconnected();
    }

    /// <summary>
    /// Hooked to the manager's OnDisconnected by setDeviceManager, so a port disconnect marks this
    /// device disconnected as well.
    /// </summary>
    void Port_OnDisconnected( object sender, OzConnEventArgs e )
    {
      CallOnDisconnected();
    }
    #endregion

    #region Config
    [OzA_Form( "Config", TabPage = "General" )]
    public new OzConf_DeviceSerial Config
    {
      // CreateDefaultConfig installs an OzConf_DeviceSerial, which this cast expects.
      get { return (OzConf_DeviceSerial)base.Config; }
      set { base.Config = value; }
    }

    protected override void CreateDefaultConfig()
    {
      Config = new OzConf_DeviceSerial();
    }
    #endregion

    #region Egyebek
    protected override bool IsLogToFile()
    {
      // The @localhost device writes no log file; SetID runs logging setup again when the ID moves
      // away from it.
      if ( ID == "@localhost" ) return false;
      return true;
    }

    public override bool logDeliveryEvents()
    {
      return false;
    }

    public override bool IsSubmitReportRequested()
    {
      return false;
    }
    #endregion

    #region Description properties
    [OzA_Details_ControlTable( Name = "Port", Section = "Connection", Type = typeof( OzGPC_Container ) )]
    public OzGPC PortInfo
    {
      get { return getPortLink(); }
    }

    OzGPC getPortLink()
    {
      // Without a manager there is no port to describe, so an empty placeholder control is shown.
      if( DeviceManager == null )
        return new OzGPC_Null();

      var name = DeviceManager.PortName;

      // Links to the serial port details page, passing the manager's port name as SerialPortID and
      // also using it as the link text.
      return new OzGPC_Hyperlink( "?a=" + CyneTraStrings.UrlEncode( "Serial port details" ) + "&SerialPortID=" + name, name );
    }

    [OzA_Details_ControlTable( Name = "Port open", Section = "Connection", Type = typeof( OzGPC_ConnectionConnect ) )]
    public OzP PortProtocol
    {
      get
      {
        if( DeviceManager == null )
          return null;
        return DeviceManager.Protocol;
      }
    }

    [DataMember]
    [OzA_Details_ControlTable( "Address", Section = "Connection", Order = -2 )]
    public string Address { get; set; }

    public override OzConnectionMode ConnectionMode
    {
      get { return OzConnectionMode.None; }
    }

    [OzA_Details_ControlTable( "Name", Section = "Connection", Order = -4 )]
    public string NameInControlTable
    {
      get { return base.Name; }
    }

    public string DeviceType { get; set; }

    public OzDeviceManager DeviceManager
    {
      get
      {
        return _deviceManager;
      }
      set
      {
        setDeviceManager( value );
      }
    }

    protected void setDeviceManager( OzDeviceManager value )
    {
      // A null value is ignored, so the current manager and its event subscription stay in place.
      if( value == null )
        return;
      // When switching managers, the handler is removed from the old one so that its disconnects
      // no longer reach this device.
      if( _deviceManager != null && _deviceManager != value )
        _deviceManager.OnDisconnected -= Port_OnDisconnected;
      _deviceManager = value;
      _deviceManager.OnDisconnected += Port_OnDisconnected;
    }
    #endregion

    #region Gui
    public OzGPC_List GetProtocolDescGPC()
    {
      var tableFact = new OzTableFactory();

      var classType = GetType();
      var binding = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
      // Includes non-public and static methods, so private command handlers marked with table
      // attributes also appear.
      var methods = classType.GetMethods( binding ).ToList();
      var containers = new OzGPC_List { ItemDistance = "1em" };

      var tables = new List<DeviceMember>();

      foreach( var methodInfo in methods )
      {
        // CreateTable returns null for a method without an OzA_TableRow attribute, so only
        // decorated methods are collected.
        var tc = tableFact.CreateTable( methodInfo );
        if( tc != null )
          tables.Add( new DeviceMember( methodInfo, tc ) );
      }

      // Each method contributes its command names, bold info lines and full-width examples,
      // followed by its table, in that order.
      foreach( var member in tables )
      {
        var m = member.Method;

        var commandAttribute = (OzA_CommandName[])m.GetCustomAttributes( typeof (OzA_CommandName), false );
        if( commandAttribute.Length > 0 )
        {
          foreach( var ozRSerialDeviceAttribute in commandAttribute )
            containers.Add( createCommandLabel( ozRSerialDeviceAttribute.Command ) );
        }

        var commandInfoAttribute = (OzA_CommandInfo[])m.GetCustomAttributes( typeof(OzA_CommandInfo), false );
        if( commandInfoAttribute.Length > 0 )
        {
          foreach( var c in commandInfoAttribute )
          {
            var l = new OzGPC_Label( c.Info );
            l.CSS.Text.FontWeight = OzFontWeight.Bold;
            l.CSSUpdate();
            containers.Add( l );
          }
        }
          
        var exampleAttribute = (OzA_Example[])m.GetCustomAttributes( typeof (OzA_Example), false );
        if( exampleAttribute.Length > 0 )
        {
          foreach( var ozRSerialDeviceAttribute in exampleAttribute )
            containers.Add( createDescriptionLabel( ozRSerialDeviceAttribute.Description ), "100%", "auto" );
        }

        containers.Add( member.Table );
      }
      return containers;
    }

    protected virtual OzGPC_Device InitGUI()
    {
      return new OzGPC_Device( this );
    }

    /// <summary>
    /// A new control is built on every read.
    /// </summary>
    public OzGPC_Device Gui { get { return InitGUI(); } }

    public override OzGPC GetTestGPC()
    {
      return null;
    }

    OzGPC createCommandLabel( string text )
    {
      return new OzGPC_Label( text ) { Class = "TableCommand" };
    }

    OzGPC createDescriptionLabel( string text )
    {
      return new OzGPC_Label( text ) { Class = "TableDescription" };
    }

    public override OzGPC GPC_Details_HomeOnRight()
    {
      return new OzGPC_Label( "Test" );
    }
    #endregion

    #region Serial communication
    public bool HandleDataReceived( OzPDU d )
    {
      // Only line-protocol PDUs are handled; anything else is rejected with false.
      var pdu = d as OzPDULineProtocol;
      if( pdu == null )
        return false;
      return OnDataReceived( pdu );
    }

    public virtual void HandleSubmitSuccess(OzPDULineProtocol data)
    {
      // A command sent without a delivery task has nobody to notify.
      if (data.Task == null)
        return;
      OzDeliveryReport deliveryReport = new OzDeliveryReport();
      deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
      deliveryReport.DeliveryDate = OzDateTime.Now;
      // Reports success to the message side of the task's routing origin, using the current time
      // as the delivery date.
      data.Task.RoutingResult.From.Msg.Delivered(data.Task.ID, deliveryReport, this, true);
    }

    public virtual void HandleSubmitFailed(OzPDULineProtocol data, string reason )
    {
      if( data.Task == null )
        return;
      var deliveryReport = new OzDeliveryReport();
      deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
      deliveryReport.DeliveryDate = OzDateTime.Now;
      data.Task.RoutingResult.From.Msg.DeliveryFailed(data.Task.ID, deliveryReport, this, true);
    }

    public virtual bool OnWelcome( OzPDULineProtocol d )
    {
      #region Parameters from welcome line
      // Parameters are taken only from the first welcome after init; later welcomes just reconfirm
      // the connection.
      if( !_intializedByWelcome )
      {
        _intializedByWelcome = true;

        if( d.Parameters.ContainsKey( "type" ) )
          DeviceType = d.Parameters[ "type" ];

        if( d.Parameters.ContainsKey( "pos" ) )
        {
          int pos;
          // A non-integer pos such as "a2" is logged and leaves DevicePosition at its previous
          // value, which is -1 by default.
          if( int.TryParse( d.Parameters[ "pos" ], out pos ) )
            DevicePosition = pos;
          else
            OzLogger.Log( M.LogSource, LogLevel.Warning, "Device position must be integer!" );
        }
      }
      #endregion

      // A welcome from a disconnected device connects it and registers it with the shared
      // connection manager; an already connected device skips this step.
      if( ConnectionState != OzConnectionState.Connected )
      {
        CallOnConnected();
        M.SetItemManager( OzConnectionManager.Instance );
        OzConnectionManager.Instance.UpdateItem( this );
      }
      return true;
    }

    bool OnDataReceived( OzPDULineProtocol d )
    {
      if ( CanLogCommunication )
        OzLogger.Log( M.LogSource, LogLevel.Debug, TypeWithName() + " -> " + d.ToString() );

      // Any exception from OnWelcome or a subclass handler is logged with the command name and
      // turned into false.
      try
      {
        if( d.Command == "welcome" )
          return OnWelcome( d );

        if( !DoDataReceived( d ) )
        {
          OzLogger.Log( M.LogSource, LogLevel.Debug, "Command not processed: " + d.ToString() );
          return false;
        }

        return true;
      }
      catch( Exception )
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "Error occurred during data switching in Device. Command: " + d.Command );
        return false;
      }
    }

    /// <summary>
    /// Subclasses return true for the commands they handle. The base handles none, so unhandled
    /// commands are logged as not processed.
    /// </summary>
    protected virtual bool DoDataReceived( OzPDULineProtocol d )
    {
      return false;
    }

    /// <summary>
    /// Non-line PDUs are dropped. An id given by the caller is kept; otherwise the device Address
    /// is filled in.
    /// </summary>
    internal void SendUrgent( OzPDU command )
    {
      var pdu = command as OzPDULineProtocol;
      if ( pdu == null )
        return;
      if ( !pdu.Parameters.ContainsKey( "id" ) )
        pdu.Parameters.Add( "id", Address );
      DeviceManager.Protocol.AddToCommandQAsUrgent( command );
    }

    /// <summary>
    /// Fills in the id, logs the PDU when communication logging is on, and hands it to the
    /// protocol's SendData.
    /// </summary>
    public void AppendToCommandQ( OzPDULineProtocol pdu )
    {
      if( !pdu.Parameters.ContainsKey( "id" ) )
        pdu.Parameters.Add( "id", Address );

      if ( CanLogCommunication )
        OzLogger.Log( M.LogSource, LogLevel.Debug, TypeWithName() + " <- " + pdu.ToString() );

      DeviceManager.Protocol.SendData( pdu );
    }

    public void AddToCommandQAsSingleton( OzPDU command )
    {
      // Without a manager, the command is logged as unsendable and dropped.
      if ( !canAddToCommandQ() )
        return;

      var pdu = command as OzPDULineProtocol;
      if ( pdu == null )
        return;
      if ( !pdu.Parameters.ContainsKey( "id" ) )
        pdu.Parameters.Add( "id", Address );

      if ( CanLogCommunication )
        OzLogger.Log( M.LogSource, LogLevel.Debug, TypeWithName() + " <- " + command.ToString() );

      DeviceManager.Protocol.AddToCommandQAsSingleton( command );
    }

    bool canAddToCommandQ()
    {
      if ( DeviceManager == null )
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "Command will not be sent, because this devices is not connected. (" + ToString() + ")" );
        return false;
      }

      return true;
    }
    #endregion

    #region Destructor methods Clean up code
    /// <summary>
    /// Unhooks from the manager before base disposal, so a later port disconnect no longer calls
    /// into this device.
    /// </summary>
    protected override void SafeDispose()
    {
      if( _deviceManager != null )
      {
        _deviceManager.OnDisconnected -= Port_OnDisconnected;
        _deviceManager = null;
      }

      base.SafeDispose();
    }

    protected override void PerformUninstall()
    {
      // The detection log cache is released after base uninstall; reading DetectionLogCache again
      // would create a fresh one.
      base.PerformUninstall();

      if( _detectionLogCache != null )
      {
        _detectionLogCache.Dispose();
        _detectionLogCache = null;
      }
    }
    #endregion

    protected override void SetID( string value )
    {
      bool tmpIdWasLocalhost = false;

      if( ID == "@localhost" && value != ID )
        tmpIdWasLocalhost = true;

      base.SetID( value );

      if( tmpIdWasLocalhost )
        base.InitLogging( true );
    }
  }
}
