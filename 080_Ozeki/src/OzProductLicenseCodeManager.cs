namespace Ozeki
{
  /// <summary>
  /// Default Manager implementation.
  /// Singleton pattern.
  /// Makes OzProductLicenseCode items persistent.
  /// </summary>
  public class OzProductLicenseCodeManager : OzItemManager<OzProductLicenseCode>
  {
    /// <summary>
    /// Gets the singleton instance of the OzProductLicenseCodeManager
    /// </summary>
    public static OzProductLicenseCodeManager Instance
    {
      // Double-checked lock: the outer test avoids locking on every access, and the inner test
      // stops two threads that both saw null from creating two managers.
      get
      {
        if (_instance == null)
        {
          lock (_sync)
          {
            if (_instance == null)
              _instance = new OzProductLicenseCodeManager();
          }
        }
        return _instance;
      }
    }

    private static readonly object _sync = new object();
    private static OzProductLicenseCodeManager _instance;

    /// <summary>
    /// Constructor makes the OzProductLicenseCode items persistent.
    /// </summary>
    private OzProductLicenseCodeManager()
    {
      // The key has to be set before MakePersistent so that stored codes are read and written
      // encrypted. The key name ties them to this machine's storage.
      SetSecurityKey(OzFeatureEncryption.GetPasswordForStorage_NonTransferAble("ProductLicenseCodeManager"));
      MakePersistent("AppData", "AppStore", "License", "Codes", "ProductLicenseCode_");
    }
  }
}
