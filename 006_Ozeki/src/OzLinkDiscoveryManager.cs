/*
 * Finds a working endpoint for a remote station and remembers it as a persistent OzLinkDiscovered
 * entry. FindBestEndpoint counts itself as in progress, first retries the cached endpoint, accepts
 * a very reliable existing link, then tries each listed endpoint in order. Each attempt registers
 * a request under "stationID_endpoint" in outstandingPingRequests, asks OzLinkAggregator to open a
 * client link, and blocks for up to 35 seconds. The link-established and link-lost handlers remove
 * the matching request, set its outcome and wake the waiter. Stop raises a flag that ends further
 * attempts and wakes every waiter.
 */
using Ozeki.Libs.Ozeki;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki
{
  public class OzLinkDiscoveryManager : OzItemManager<OzLinkDiscovered>
  {
    /// <summary>
    /// Number of discoveries in progress, updated atomically. While
    /// zero, link events are ignored.
    /// </summary>
    private int AnyDiscoveryInProgress;
    /// <summary>
    /// Only ever set to true, in Stop, so after a stop every discovery returns false.
    /// </summary>
    private bool _stopRequested;

    private static readonly object sync = new object();

    public bool FindBestEndpoint(string remoteStationID, List<string> possibleEndpoints, out string endpoint, out string errorMessage)
    {
      // The try/finally keeps the counter balanced even if the search throws, so the handlers are
      // not left active.
      Interlocked.Increment(ref AnyDiscoveryInProgress);
      bool result;
      try
      {
        result =  findBestEndpointNow(remoteStationID, possibleEndpoints, out endpoint, out errorMessage);
      }
      finally
      {
        Interlocked.Decrement(ref AnyDiscoveryInProgress);
      }

      return result;
    }

    private bool findBestEndpointNow(string remoteStationID, List<string> possibleEndpoints, out string cachedendpoint, out string errorMessage)
    {
      var forid = OzLogSource.Create(remoteStationID);
      cachedendpoint = null;
      errorMessage = null;

      OzLogger.Log(new OzLogSource[] { LogSource, forid }, LogLevel.Debug, "[Discovery request] Find link to " + remoteStationID + ". Possible endpoints: " + string.Join(", ", possibleEndpoints));

      // If the cached endpoint is listed but fails, cachedendpoint still holds it, so the loop
      // below skips it instead of testing it twice.
      if (isCachedEndpointOk(remoteStationID, possibleEndpoints, out cachedendpoint))
      {
        OzLogger.Log(LogSource, LogLevel.Debug, "[Discovery result] Not needed. Already connected to " + cachedendpoint);
        return true;
      }

      // An existing very reliable link ends the search with success without trying endpoints; the
      // out endpoint is then null or the cached endpoint value left by the check above.
      if(OzLinkAggregator.Instance.GetLinkInformation(remoteStationID).ConnectionReliability == OzConnectionReliability.VeryReliable)
      {
        return true;
      }

      // Example: with endpoints A, B, C and a failed cached B, the loop tries A, skips B, then
      // tries C, returning at the first success.
      foreach (string endpoint in possibleEndpoints)
      {
        if (endpoint == cachedendpoint) // already tested
          continue;

        // A stop returns false with errorMessage still null, unlike the exhausted-list case.
        if (_stopRequested)
          return false;

        if (isEndpointOk(remoteStationID, endpoint))
        {
          cachedendpoint = endpoint;
          OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery result] Success. Connected to " + endpoint);
          return true;
        }
      }

      errorMessage = "Could not connect to any of the listed endpoints";
      OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Information, "[Discovery result] Failed. " + errorMessage);
      return false;
    }

      
    private bool isEndpointOk(string remoteStationID, string endpoint)
    {
      if (_stopRequested)
          return false;

      bool result = tryConnect(remoteStationID, endpoint);

      // Rechecked after the blocking wait so a connection that succeeds during shutdown is neither
      // reported nor stored.
      if (_stopRequested)
          return false;

      if (result)
      {
        updateStoredEndpoint(remoteStationID, endpoint);
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Deletes every saved entry for the station before adding the new one, so this path leaves one
    /// entry per station.
    /// </summary>
    private void updateStoredEndpoint(string remoteStationID, string endpoint)
    {
      var querySavedEndpoint = Select().Where(x=>x.RemoteStationID == remoteStationID).Query();
      if (querySavedEndpoint.Count > 0)
        Remove(querySavedEndpoint, true);

      var discovered = new OzLinkDiscovered(remoteStationID, endpoint);
      Add(discovered);

      return;
    }

    private bool isCachedEndpointOk(string remoteStationID, List<string> possibleEndpoints, out string endpoint)
    {
      endpoint = null;

      var querySavedEndpoint = Select().Where(x=>x.RemoteStationID == remoteStationID).Query();
      if (querySavedEndpoint.Count == 0)
        return false; // no cache entry found!

      // Only the first saved entry is used.
      endpoint = querySavedEndpoint[0].RemoteEndPoint;

      if(possibleEndpoints.Contains(endpoint))
      {
        OzLogger.Log(LogSource, LogLevel.Debug, "[Discovery] Cached endpoint for " + remoteStationID + " is: " + endpoint);
        return tryConnect(remoteStationID, endpoint);
      }
      else
      {
        // A saved endpoint no longer among the candidates is deleted, and discovery falls through
        // to the other checks.
        Remove(querySavedEndpoint, true);
        OzLogger.Log(LogSource, LogLevel.Information, "[Discovery] Connection failed on all endpoints.");
        return false;
      }
    }

    public void Stop()
    {
      if(_stopRequested)
        return;

      // The flag is raised before waiters are woken, so each woken attempt sees it and returns
      // false.
      _stopRequested = true;

      try
      {
        // Any exception while releasing waiters is swallowed, so Stop does not throw.
        killOutstandingRequests();
      }
      catch
      {
      }
    }

    private void killOutstandingRequests()
    {
      // Iterates a snapshot because handlers may remove entries concurrently; the requests stay in
      // the dictionary, and Established is left as it was.
      foreach(OzConnectionSetupRequest request in outstandingPingRequests.Values.ToList())
      {
        request.WaitEvent.Set();
      }
    }

    private void subscribeEvents()
    {
      OzLinkManager_Combined.Instance.OnLinkEstablished += Instance_OnLinkEstablished;
      OzLinkManager_Combined.Instance.OnConnectionLost += Instance_OnLinkLost;
    }

    private void unsubscribeEvents()
    {
      OzLinkManager_Combined.Instance.OnLinkEstablished -= Instance_OnLinkEstablished;
      OzLinkManager_Combined.Instance.OnConnectionLost -= Instance_OnLinkLost;
    }

    private void setupLogging()
    {
      M.LogSource = OzLinkManager_Combined.Instance.M.LogSource;
    }

    void Instance_OnLinkLost(object sender, OzP2PConnectionLostArgs e)
    {
      // While no discovery is running, lost links are ignored.
      if (AnyDiscoveryInProgress == 0)
        return;

      // A null endpoint cannot form a request key, so the event is logged and dropped.
      if (e.RemoteEndpoint == null)
      {
        OzLogger.Log(LogSource, LogLevel.Error, "[Discovery] Connection lost with empty remote endpoint.");
        return;
      }

      string eventKey = e.StationID + "_" + e.RemoteEndpoint;

      if (!outstandingPingRequests.ContainsKey(eventKey))
        return;

      OzConnectionSetupRequest request;
      // TryRemove lets only one handler claim a request; if another thread already removed it,
      // this one stops.
      if (!outstandingPingRequests.TryRemove(eventKey, out request))
        return;

      OzLogger.Log(LogSource, LogLevel.Debug, "[Discovery] Connection lost. " + eventKey);

      request.Established = false;
      request.WaitEvent.Set();
    }
      
    void Instance_OnLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
    {
      if (AnyDiscoveryInProgress == 0) // only need 1st time connections!!! not later link failures
        return;

      Instance_OnLinkEstablishedNow(sender, e);
    }
      
    void Instance_OnLinkEstablishedNow(object sender, OzP2PConnectionEstablishedArgs e)
    {
      string key = e.StationID + "_" + e.RemoteEndpoint;

      if (!outstandingPingRequests.ContainsKey(key))
        return;

      OzConnectionSetupRequest request;
      if (!outstandingPingRequests.TryRemove(key, out request))
        return;

      OzLogger.Log(LogSource, LogLevel.Debug, "[Discovery] Connection established. " + key);

      // Established is set before the event is signalled so the woken waiter reads the final
      // outcome.
      request.Established = true;
      request.WaitEvent.Set();
    }
      
    /// <summary>
    /// Keyed by "stationID_endpoint", the same format both handlers build from event data.
    /// </summary>
    private ConcurrentDictionary<string, OzConnectionSetupRequest> outstandingPingRequests;
    private void createWaitingForPong()
    {
      outstandingPingRequests = new ConcurrentDictionary<string, OzConnectionSetupRequest>();
    }

    private bool tryConnect(string remoteStationID, string endpoint)
    {
      var forid = OzLogSource.Create(remoteStationID);
      OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery] Trying to connect to " + remoteStationID + " at: " + endpoint);

      var request = new OzConnectionSetupRequest(remoteStationID, endpoint);
      // Registered before the link is requested so an establish event raised during link creation
      // already finds it. If the key already exists, TryAdd keeps the existing entry, and the
      // handlers signal that one instead.
      outstandingPingRequests.TryAdd(remoteStationID + "_" + endpoint, request);

      OzLinkAggregator.Instance.CreateClientLink(remoteStationID, endpoint);

      return waitForResult(request, remoteStationID, endpoint);
    }

    private bool waitForResult(OzConnectionSetupRequest setupRequest, string remoteStationID, string endpoint)
    {
      if (_stopRequested)
          return false;

      var forid = OzLogSource.Create(remoteStationID);
      // WaitOne takes milliseconds: 35000 is a 35-second limit per endpoint.
      bool check = setupRequest.WaitEvent.WaitOne(35000);

      if (!check)
      {
        OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery] Timeout. Closing link. To: " + remoteStationID + " at: " + endpoint);
        // On timeout the whole link to the station is closed, and the request is removed so a late
        // event finds nothing to signal.
        OzLinkManager_Combined.Instance.CloseLink(remoteStationID, "[Discovery] Timeout.");
        OzConnectionSetupRequest request;
        outstandingPingRequests.TryRemove(remoteStationID+"_"+endpoint, out request);
        OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery] Connection failed. Timeout. Removed: " + remoteStationID + " at: " + endpoint);
        return false;
      }

      if (setupRequest.Established)
        OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery] Connection success. To: " + remoteStationID + " at: " + endpoint);
      else
        OzLogger.Log(new OzLogSource[]{LogSource, forid}, LogLevel.Debug, "[Discovery] Connection failed. Lost. To: " + remoteStationID + " at: " + endpoint);

      return setupRequest.Established;
    }

    private static OzLinkDiscoveryManager _instance;
    public static OzLinkDiscoveryManager Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (sync)
          {
            if (_instance == null)
            {
              _instance = new OzLinkDiscoveryManager();
            }
          }
        }
        return _instance;
      }
    }

    private OzLinkDiscoveryManager()
    {
      // Created in this order so the request dictionary exists before subscribeEvents lets the
      // handlers run.
      AnyDiscoveryInProgress = 0;
      MakePersistent(new string[] {"P2P", "P2P_RelayDiscovery", "dc_"});
      setDefaultItemManager();
      setupLogging();
      createWaitingForPong();
      subscribeEvents();
    }

    private void setDefaultItemManager()
    {
      OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzLinkDiscovered), this, true);
    }

    protected override void SafeDispose()
    {
      // Events are unsubscribed first so no handler runs on a disposed manager.
      unsubscribeEvents();
      base.SafeDispose();
    }
  }
}
