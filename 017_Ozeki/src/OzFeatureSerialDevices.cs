/*
 * Provides the serial devices feature as a lazily created singleton. On initialize it registers
 * the Arduino port protocol detector and factory with port discovery; on start it adds a help menu
 * link; on type registration it hooks in the serial device type selector. It depends on the
 * communication and serial port features and exposes connect and disconnect events for serial
 * devices, logging any exceptions from their handlers.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ozeki
{
  [OzA_NiceTypeName( "Serial devices" )]
  public class OzFeatureSerialDevices : OzFeature
  {
    public static OzLogSource LogSourceGpc = OzLogSource.Create( "Serial devices" );
    public const bool RegisterConnectedSerialDevices_In_ConnectionManager = true;

    static readonly object _sync = new object();
    static OzFeatureSerialDevices _instance = null;

    protected override void DoStart()
    {
      createHelpMenuLink();
      base.DoStart();
    }

    void createHelpMenuLink()
    {
      OzStartMenuItem item = new OzStartMenuItem();
      item.Name = "Help/Connections";
      item.Link = "/Help/?a=About&About_NavigationPanel_SelectedPanel=2" + CyneTraStrings.NoCacheRandomString();
      item.Icon = "OzConnectionManager_icon.svg";
      OzGPC_StartMenu.StartMenuItems.Add( item );
    }

    public event EventHandler<DeviceEventArgs> OnSerialDeviceConnected;
    public event EventHandler<DeviceEventArgs> OnSerialDeviceDisconnected;

    public void CallOnSerialDeviceConnected( OzC_DeviceSerial dev )
    {
      // Handler exceptions are logged with the device and the reason rather than passed back to
      // the caller.
      OnSerialDeviceConnected.Raise( this, new DeviceEventArgs(dev), exception => OzLogger.Log( OzHW.LogSource, LogLevel.Error, string.Format( "Error occured during OnSerialDeviceConnected event. Device: {0}. Reason: {1}", dev.ToString(), exception.Message ) ) );
    }

    public void CallOnSerialDeviceDisconnected( OzC_DeviceSerial dev )
    {
      OnSerialDeviceDisconnected.Raise( this, new DeviceEventArgs(dev), exception => OzLogger.Log( OzHW.LogSource, LogLevel.Error, string.Format( "Error occured during OnSerialDeviceDisconnected event. Device: {0}. Reason: {1}", dev.ToString(), exception.Message ) ) );
    }

    protected override void DoInitialize()
    {
      RegisterArduinoProtocol();
    }

    public static void RegisterArduinoProtocol()
    {
      // Pairs a test on incoming data with a factory, so port discovery can create the Arduino
      // protocol when the test matches.
      OzP_PortDiscovery.RegisterProtocols( OzPortProtocolArduino.IsArduinoProtocol, OzPortProtocolArduino.Create );
    }

    protected override void DoAddSitemapNodes()
    {

    }

    void SetupRedirections()
    {
    }

    public static OzFeatureSerialDevices Instance
    {
      get
      {
        // Double-checked locking: the lock is taken only while no instance exists, and the second
        // check keeps two threads from both constructing one.
        if( _instance == null )
          lock( _sync )
            if( _instance == null )
              _instance = new OzFeatureSerialDevices();
        return _instance;
      }
    }

    /// <summary>
    /// Protected, so instances come from Instance.
    /// </summary>
    protected OzFeatureSerialDevices()
    {
    }

    protected override OzFeature[] DoGetDependencies()
    {
      return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureSerialPorts.Instance };
    }

    protected override void DoRegisterTypes()
    {
      // Serial devices get their own type selector control and are offered where sensor types are
      // selected.
      OzEntityDescription<OzC_DeviceSerial>.Get.TypeSelector = typeof( OzGPC_TypeSelector_DeviceSerial );

      OzTypeSelector_Reg<OzC_Sensor>.RegisterType( typeof( OzC_DeviceSerial ) );

      // DeviceEmulator is kept out of the types listed on the help page.
      Page_CHelp.ExcludeTypes.Add(typeof(DeviceEmulator));
    }
  }
}
