/*
 * Finds the machine's location from its public IP address and keeps the last position reported for
 * the user. Each lookup tries two online services in order and then an offline database, stopping
 * at the first one that returns true. The user position is one object that is updated in place
 * under a lock and handed out only as a copy. Instance creates the single object lazily, and the
 * same static lock guards both its creation and the position.
 */
namespace Ozeki
{
  public class OzFeatureGeo : OzFeature
  {
    /// <summary>
    /// This is static, so one lock covers singleton creation and every read and write of the user
    /// position.
    /// </summary>
    private static readonly object _sync = new object();
    /// <summary>
    /// This stays null until the first UpdateUserPosition call. After that, the same object is
    /// overwritten in place and is never returned directly.
    /// </summary>
    private OzGeoCoordinates _userGeoCoords;

    public bool GetMyCoordinates(out OzGeoCoordinates geoCoordinates)
    {
      if (GetMyCoordinates_LookupIP(out geoCoordinates)) return true;

      return false;
    }

    public bool GetMyAddress(out OzAddress address)
    {
      if (GetMyAddress_LookupIP(out address)) return true;

      return false;
    }

    /// <summary>
    /// A null or empty public IP ends the lookup at once with a null address. Otherwise the online
    /// providers are asked before the offline one.
    /// </summary>
    private bool GetMyAddress_LookupIP(out OzAddress address)
    {
      var ip = OzFeatureMyComputer.Instance.PublicIPAddress;
      if (string.IsNullOrEmpty(ip))
      {
        address = null;
        return false;
      }

      if (LocateIP_GetAddress_Online(ip, out address)) return true;
      if (LocateIP_GetAddress_Offline(ip, out address)) return true;

      address = null;
      return false;
    }

    /// <summary>
    /// The second service is asked only when the first returns false. On failure, address holds
    /// whatever the last provider put in it.
    /// </summary>
    public bool LocateIP_GetAddress_Online(string ipv4Address, out OzAddress address)
    {
      if (OzLocateIP_Ipapicom.Instance.GetAddress(ipv4Address, out address)) return true;
      if (OzLocateIP_Ipstackcom.Instance.GetAddress(ipv4Address, out address)) return true;

      return false;
    }

    public bool LocateIP_GetAddress_Offline(string ipv4Address, out OzAddress address)
    {
      if (OzLocateIP_Offline_Maxmindcom.Instance.GetAddress(ipv4Address, out address)) return true;

      address = null;
      return false;
    }

    private bool GetMyCoordinates_LookupIP(out OzGeoCoordinates geoCoordinates)
    {
      var ip = OzFeatureMyComputer.Instance.PublicIPAddress;
      if (string.IsNullOrEmpty(ip))
      {
        geoCoordinates = null;
        return false;
      }

      if (LocateIP_GetCoords_Online(ip, out geoCoordinates)) return true;
      if (LocateIP_GetCoords_Offline(ip, out geoCoordinates)) return true;

      return false;
    }

    public bool LocateIP_GetCoords_Online(string ipv4Address, out OzGeoCoordinates geoCoordinates)
    {
      if (OzLocateIP_Ipapicom.Instance.GetCoordinates(ipv4Address, out geoCoordinates)) return true;
      if (OzLocateIP_Ipstackcom.Instance.GetCoordinates(ipv4Address, out geoCoordinates)) return true;

      return false;
    }

    public bool LocateIP_GetCoords_Offline(string ipv4Address, out OzGeoCoordinates geoCoordinates)
    {
      if (OzLocateIP_Offline_Maxmindcom.Instance.GetCoordinates(ipv4Address, out geoCoordinates)) return true;

      geoCoordinates = null;
      return false;
    }

    /// <summary>
    /// All three values are written inside the lock, so GetUserPosition never sees a position that
    /// is only partly updated.
    /// </summary>
    public void UpdateUserPosition(double latitude, double longitude, double accuracy)
    {
      lock (_sync) // Work synchronously
      {
        if (_userGeoCoords == null)
        {
          _userGeoCoords = new OzGeoCoordinates();
        }
        _userGeoCoords.Latitude = latitude;
        _userGeoCoords.Longitude = longitude;
        _userGeoCoords.Accuracy = accuracy;
      }
    }

    /// <summary>
    /// This returns a fresh copy, so callers cannot change the stored position. It returns null
    /// until a position has been reported.
    /// </summary>
    public OzGeoCoordinates GetUserPosition()
    {
      lock (_sync) // Work synchronously
      {
        if (_userGeoCoords == null) return null;
        return new OzGeoCoordinates
        {
          Latitude = _userGeoCoords.Latitude,
          Longitude = _userGeoCoords.Longitude,
          Accuracy = _userGeoCoords.Accuracy
        };
      }
    }

    private static OzFeatureGeo _instance;

    public static OzFeatureGeo Instance
    {
      get
      {
        if (_instance != null) return _instance;

        lock (_sync) // Work synchronously
        {
          // This is checked again inside the lock because another thread may have created the
          // instance while this one was waiting.
          if (_instance != null) return _instance;

          _instance = new OzFeatureGeo();
          return _instance;
        }
      }
    }

    protected OzFeatureGeo() { }
  }
}
