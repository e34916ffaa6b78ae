namespace Ozeki
{
  //loader to add chat over serialmessenger

  
  public class Loader_HWChat : OzLoader
  {
    private static bool _deviceSerialPowersCreated;

    /// <summary>
    /// Runs the P2P user power setup, which this loader relies on for some config.
    /// </summary>
    public override void CreateTypes(object context)
    {
      //need the P2P base for some config
      Loader_P2P.CreatePowersForUser();
    }

    public override void CreateFeatures(object context)
    {
      //include serial devices
      OzFeatureManager.Instance.Add(OzFeatureSerialDevices.Instance);
    }

    public override void CreateApps(object context)
    {

    }

    //register chat power bindings for serial devices
    public static void CreatePowersForDeviceSerial()
    {
      // Guard makes repeated calls no-ops, so each binding is registered only once per process;
      // the flag is static and unsynchronized.
      if (_deviceSerialPowersCreated)
      {
        return;
      }
      // Flag is set before registering, so a failing registration is not retried by later calls.
      _deviceSerialPowersCreated = true;

      OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial), 
                                           typeof(OzPowerChat_Window),
                                           OzPowerRegistrationMode.Dependency);
      OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial),
                                           typeof(OzPowerChat_ConversationHost),
                                           OzPowerRegistrationMode.Dependency);
    }
  }
}
