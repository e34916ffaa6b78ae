/*
 * Runs the peer-to-peer link transport as a singleton feature that depends on OzFeatureMyComputer.
 * Starting does anything only in TcpBased operation mode: DoStart starts OzLinkAggregator and
 * marks the feature started, DoStartCompleted then begins listening, and DoStop stops discovery
 * before the aggregator. The chat config is cached statically, loaded from OzConfigManager or
 * created with the default P2P port, and dropped when that item is updated.
 */
using Ozeki.Libs.Ozeki;
using System;

namespace Ozeki
{
  [OzA_NiceTypeName("P2PTransport")]
  public class OzFeatureP2PTransport : OzFeature
  {
    public const bool UseSSL = true;

    /// <summary>
    /// Set only when DoStart started the aggregator; the start-completed and stop steps skip their
    /// work while it is false.
    /// </summary>
    private bool _started;

    private static OzConf_Chat _config;

    private static readonly object _sync = new object();

    private static OzFeatureP2PTransport _instance;

    protected override void DoInitialize ()
    {
    }

    private void setupLogging ()
    {
      M.LogSource = OzLogSource.Create("P2PS2STransport");
    }

    protected override void DoStart()
    {
      if (Config.OperationMode != OzChatNetworkMode.TcpBased)
        return;

      _started = true;
      OzLinkAggregator.Instance.Start();
    }

    protected override void DoStartCompleted()
    {
      if (!_started)
        return;

      OzLinkAggregator.Instance.StartListen();
    }

    protected override void DoStop ()
    {
      if (!_started)
        return;

      // Discovery is stopped first, which releases its pending connection waits before the
      // aggregator itself stops.
      OzLinkDiscoveryManager.Instance.Stop();
      OzLinkAggregator.Instance.Stop();
    }

    public static int GetConfiguredP2PListenerPort()
    {
      return Config.ServerConfig.ListenPort;
    }

    public static int GetDefaultP2PPort()
    {
      return ProgramSettings.ReleasePortP2P;
    }

    public static OzConf_Chat Config { get { return GetConfig(); } }

    public static OzConf_Chat GetConfig()
    {
      if (_config != null)
        return _config;

      if (OzConfigManager.Instance.ContainsKey(OzConf_Chat.ConfigID))
        _config = OzConfigManager.Instance[OzConf_Chat.ConfigID] as OzConf_Chat;

      // Reached when the key is absent or its item is not an OzConf_Chat; the new config gets the
      // release P2P port as ListenPort and is registered.
      if (_config == null)
      {
        _config = new OzConf_Chat();
        _config.ID = OzConf_Chat.ConfigID;
        _config.ServerConfig.ListenPort = GetDefaultP2PPort();
        OzConfigManager.Instance.Add(_config);
      }

      OzConfigManager.Instance.OnItemUpdated += new EventHandler<OzEventArgs<OzConf>>(Instance_OnItemUpdated);

      return _config;
    }

    private static void Instance_OnItemUpdated(object sender, OzEventArgs<OzConf> e)
    {
      // Clearing the cache makes the next Config read fetch the updated item from OzConfigManager
      // again.
      if (e.Item != _config)
        return;

      _config = null;
    }

    public static OzFeatureP2PTransport Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (_sync)
          {
            if (_instance == null)
            {
              _instance = new OzFeatureP2PTransport();
            }
          }
        }

        return _instance;
      }
    }

    private OzFeatureP2PTransport()
    {
      setupLogging();
    }

    protected override OzFeature[] DoGetDependencies()
    {
      return new OzFeature[] {
        OzFeatureMyComputer.Instance
      };
    }
  }
}
