/*
 * Connects the program to a notification service for one logged-in user. It stores encrypted
 * credentials and server-supplied settings in OzConfigManager under fixed string IDs, downloads
 * and decrypts notifications, and reports which ones were viewed. Config is built in a chain.
 * ChangeWorkspace stores the app config with its base URLs. downloadNotificationList then fetches
 * the channel list, which stores the notification config (endpoint URLs) and the server config
 * (UDP and AI shortcut settings). startClientIfEnabled reads that server config to run a UDP
 * client, whose "downloadnotif" tasks trigger another download. Every HTTP call goes through
 * makeRequest, which turns failures into exceptions that the download methods catch and return as
 * false plus an error string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Ozeki.Common;

namespace Ozeki
{
  class OzMyOzekiClient
  {
    /// <summary>
    /// Values for the "api" query parameter that getApiUrl adds. The three notification names are
    /// used only while no notification config is stored; after that, the stored endpoint URLs
    /// replace them.
    /// </summary>
    public const string API_NAME_APP_INIT = "androidappinit";
    public const string API_NAME_NOTIFICATION_LIST = "notificationlist";
    public const string API_NAME_NOTIFICATION_CHANNELLIST = "notificationchannellist";
    public const string API_NAME_NOTIFICATION_VIEWED = "notificationviewed";
    public const string URL_CONFIG = "https://config.example/";

    /// <summary>
    /// Two log sources. Client events go to client.txt and request/response lines go to http.txt,
    /// as wired in setupLogging.
    /// </summary>
    private readonly OzLogSource _logSourceClient;
    private readonly OzLogSource _logSourceHttp;
    public OzLogConsumer LogConsumerClient;
    public OzLogConsumer LogConsumerHttp;
    public event EventHandler OnLogin;
    public event EventHandler OnLogout;
    /// <summary>
    /// A plain delegate field, not an event, so assigning it replaces any handler already set. It
    /// carries the AI shortcut URL and its enabled flag.
    /// </summary>
    public EventHandler<OzEventArgs<string, bool>> OnAiShortcutOptionsChanged;
    /// <summary>
    /// The running UDP notification client, or null when none runs. Only startClientIfEnabled sets
    /// it and only stopClient clears it.
    /// </summary>
    private OzMyOzekiNotificationClient _client;
    /// <summary>
    /// Guards the creation of _instance in the Instance getter.
    /// </summary>
    private static readonly object _sync = new object();
    private static OzMyOzekiClient _instance;

    /// <summary>
    /// Saves the credentials first, because downloadNotificationList reads the API key back from
    /// the stored user config to hash it. The forced flag makes the download refresh the channel
    /// list and restart the UDP client even when the stored channel configuration still matches. On
    /// any failure it returns without raising OnLogin, but the saved user config stays in place.
    /// </summary>
    public void Login(string apiKey, string privateKeyPem)
    {
      const bool forceRestartNotifClient = true;
      saveUserConfig(apiKey, privateKeyPem);
      // Passes the IDs of notifications already stored locally as the known IDs.
      if (!downloadNotificationList(OzMyOzekiNotificationManager.Instance.Keys().ToArray(), out var resp, out _, forceRestartNotifClient))
      {
        return;
      }

      // A missing or empty private key ends the login here, after the channel list and client have
      // already been refreshed.
      if (!getUserPrivateKey(out var rsaEncrypt) || resp == null)
      {
        return;
      }

      if (resp.Entries.Count() > 0)
      {
        createAndDisplayNotification(resp, rsaEncrypt);
      }

      OzEventArgsExtension.Raise(OnLogin, this, EventArgs.Empty);
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Login completed successfully.");
    }

    /// <summary>
    /// Both secrets are stored only in encrypted form under the user config ID. AddOrUpdate
    /// overwrites the values from any earlier login.
    /// </summary>
    private void saveUserConfig(string apiKey, string privateKeyPem)
    {
      var conf = new OzConf_MyOzekiUserConfig();
      conf.ID = "MyOzeki User config";
      conf.ApiKeyEncrypted = OzFeatureEncryption.Encrypt(apiKey);
      conf.PrivateKeyPemEncrypted = OzFeatureEncryption.Encrypt(privateKeyPem);
      OzConfigManager.Instance.AddOrUpdate(conf);
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "User configuration saved successfully.");
    }

    /// <summary>
    /// Decrypts the stored PEM key and wraps it so notification fields can be decrypted. Returns
    /// false, with rsaEncrypt null, when the decrypted key is empty.
    /// </summary>
    private bool getUserPrivateKey(out OzRSAEncrypt rsaEncrypt)
    {
      rsaEncrypt = null;
      var privateKey = OzFeatureEncryption.Decrypt(OzConfigManager.Instance.Select<OzConf_MyOzekiUserConfig>("MyOzeki User config").PrivateKeyPemEncrypted);
      if (string.IsNullOrEmpty(privateKey))
      {
        OzLogger.Log(_logSourceClient, LogLevel.Error, "Failed to retrieve private key.");
        return false;
      }

      var rsaKeys = new OzRSAKeys(privateKey);
      rsaEncrypt = new OzRSAEncrypt(rsaKeys);
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Private key retrieved successfully.");

      return true;
    }

    /// <summary>
    /// Raises OnLogout before tearing anything down. It then stops the UDP client, removes the
    /// user, notification and server configs, and clears stored notifications. The app config
    /// holding the chosen workspace is kept, so a later login reuses it; only RemoveWorkSpace
    /// deletes it.
    /// </summary>
    public void Logout()
    {
      OzEventArgsExtension.Raise(OnLogout, this, EventArgs.Empty);
      stopClient();
      removeConfigs();
      OzMyOzekiNotificationManager.Instance.Clear();
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Logout completed.");
    }

    private void removeConfigs()
    {
      OzConfigManager.Instance.Remove("MyOzeki User config");
      OzConfigManager.Instance.Remove("MyOzeki Notification config");
      OzConfigManager.Instance.Remove("MyOzeki Server config");
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Configurations removed.");
    }

    /// <summary>
    /// Builds a file URL to the bundled workspace selector page. The path is located relative to
    /// the assembly that defines Loader_P2P_MyOzeki, not the current directory.
    /// </summary>
    public static string GetWorkspaceSelectorUrl()
    {
      var pluginRootPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Loader_P2P_MyOzeki)).Location);
      var workspaceSelectorHtmlPath = Path.Combine(pluginRootPath, "Resources", "WorkspaceSelector", "index.html");
      return "file:///" + workspaceSelectorHtmlPath;
    }

    /// <summary>
    /// Appends the error text as an encoded query parameter that the selector page receives.
    /// </summary>
    public static string GetWorkspaceSelectorUrlOnError(string error)
    {
      return GetWorkspaceSelectorUrl() + "?error=" + CyneTraStrings.UrlEncode(error);
    }

    /// <summary>
    /// Both values are URL-encoded, so an &amp; or ? inside the error or the requested URL cannot
    /// split the query.
    /// </summary>
    public static string GetPageLoadErrorUrl(string error, string requestUrl)
    {
      var pluginRootPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Loader_P2P_MyOzeki)).Location);
      var errorHtmlPath = Path.Combine(pluginRootPath, "Resources", "WorkspaceSelector", "error.html");
      return "file:///" + errorHtmlPath + "?error=" + CyneTraStrings.UrlEncode(error) + "&requestedUrl=" + CyneTraStrings.UrlEncode(requestUrl);
    }

    /// <summary>
    /// Derives a user ID as the md5 of the SHA-512 hash of the decoded API key joined with the
    /// workspace selector file URL. Because that URL contains the install path, the same key gives
    /// different IDs for installs in different folders. Returns false when no user config is
    /// stored.
    /// </summary>
    public bool GetCalculatedUserId(out string userId)
    {
      userId = null;
      var workspaceUrl = GetWorkspaceSelectorUrl();

      var userConfig = OzConfigManager.Instance["MyOzeki User config"] as OzConf_MyOzekiUserConfig;
      if (userConfig == null)
        return false;
      // The decrypted API key is read as hex text and turned into bytes before hashing.
      // getApiKeyHash computes the same value.
      var apiKeyHash = CyneTraStrings.sha512(CyneTraStrings.FromHexStringToBytes(OzFeatureEncryption.Decrypt(userConfig.ApiKeyEncrypted)));
      if (apiKeyHash == null || workspaceUrl == null)
        return false;

      userId = CyneTraStrings.md5(apiKeyHash + workspaceUrl);
      return true;
    }

    /// <summary>
    /// Returns true with url null when no workspace has been chosen yet. Returns false only when an
    /// expired base URL could not be refreshed.
    /// </summary>
    public bool GetBrowserBaseURL(out string url, out string error)
    {
      url = null;
      if (!updateAppConfig(out var conf, out error))
      {
        return false;
      }
      if (conf == null)
      {
        return true;
      }
      url = conf.BrowserBaseUrl;
      return true;
    }

    /// <summary>
    /// Always downloads a fresh app config for the given workspace and stores it. On failure, the
    /// previously stored app config is left unchanged.
    /// </summary>
    public bool ChangeWorkspace(string workspaceUrl, out string baseUrl, out string error)
    {
      baseUrl = null;
      error = null;

      if (!downloadAppConfig(workspaceUrl, out var conf, out error))
      {
        return false;
      }

      baseUrl = conf.BrowserBaseUrl;
      OzLogger.Log(_logSourceClient, LogLevel.Info, "ChangeWorkspace completed. Base URL: " + baseUrl);
      return true;
    }

    public void RemoveWorkSpace()
    {
      OzConfigManager.Instance.Remove("MyOzeki App config");
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Workspace Removed.");
    }

    /// <summary>
    /// Refreshes the stored app config only when its base URL has expired. A missing config counts
    /// as success with conf null, and an unexpired one is returned as stored. Otherwise it
    /// downloads again from the workspace URL saved in that config, and conf becomes the new config
    /// or null on failure.
    /// </summary>
    private bool updateAppConfig(out OzConf_MyOzekiAppConfig conf, out string error)
    {
      error = null;
      conf = null;

      if (!OzConfigManager.Instance.ContainsKey("MyOzeki App config"))
      {
        OzLogger.Log(_logSourceClient, LogLevel.Info, "updateAppConfig: Config ID not found.");
        return true;
      }

      conf = OzConfigManager.Instance.Select<OzConf_MyOzekiAppConfig>("MyOzeki App config");
      // BaseURLValidUntil holds a local time, set in createConfigApp from Unix seconds.
      if (conf.BaseURLValidUntil > OzDateTime.Now)
      {
        OzLogger.Log(_logSourceClient, LogLevel.Info, "updateAppConfig: Base URL is still valid.");
        return true;
      }

      OzLogger.Log(_logSourceClient, LogLevel.Info, "updateAppConfig was successful");
      return downloadAppConfig(conf.WorkspaceUrl, out conf, out error);
    }

    private bool downloadAppConfig(string workspaceUrl, out OzConf_MyOzekiAppConfig conf, out string error)
    {
      if (!downloadAppInit(workspaceUrl, out conf, out error))
      {
        return false;
      }

      // Sets the fixed ID under which the rest of this class reads the app config.
      conf.ID = "MyOzeki App config";
      OzConfigManager.Instance.AddOrUpdate(conf);
      return true;
    }

    /// <summary>
    /// Sends a GET to the workspace URL with the platform, hashed device ID, device name and
    /// version, then builds the app config from the reply. Any exception, including the HTTP and
    /// parse failures thrown by makeRequest, becomes false with an error message.
    /// </summary>
    private bool downloadAppInit(string workspaceUrl, out OzConf_MyOzekiAppConfig conf, out string error)
    {
      var query = new NameValueCollection
      {
        {"platform", getPlatformLabel()},
        {"deviceid", CyneTraStrings.md5(OzFeatureMyComputer.StationID)},
        {"devicename", OzFeatureMyComputer.StationID},
        {"appversion", OzFeatureMyComputer.MasterVersion.ToString()}
      };

      try
      {
        var apiUrl = getApiUrl(workspaceUrl, API_NAME_APP_INIT, query);
        OzLogger.Log(_logSourceClient, LogLevel.Debug, "downloadAppInit: Sending request to " + apiUrl);
        var resp = makeRequestGet<OzPDU_MyOzeki_AppInitResp>(apiUrl, out var downParams);
        // Relative URLs in the reply are resolved against downParams.ResponseUrl, the URL reported
        // for the response, not against workspaceUrl.
        conf = createConfigApp(downParams.ResponseUrl, resp);
        OzLogger.Log(_logSourceClient, LogLevel.Info, "downloadAppInit completed. Config created with BrowserBaseUrl: " + conf.BrowserBaseUrl);
        error = null;
        return true;
      }
      catch (Exception ex)
      {
        error = "Failed to download app config. " + ex.Message;
        OzLoggerAdvanced.LogException(_logSourceClient, ex, "Failed to download app config. ");
        conf = null;
        return false;
      }
    }

    /// <summary>
    /// Cuts the query from the response URL to get the workspace URL, then resolves the browser and
    /// notification base URLs against it, also without query. For example, a response path ending
    /// in /ws/api with a relative BrowserBaseURL of b/ gives a path ending in /ws/b/, while an
    /// absolute value replaces the path entirely.
    /// </summary>
    private OzConf_MyOzekiAppConfig createConfigApp(string responseUrl, OzPDU_MyOzeki_AppInitResp resp)
    {
      var workspaceUrl = new Uri(responseUrl).GetLeftPart(UriPartial.Path);
      var workspaceUri = new Uri(workspaceUrl);
      var browserBaseURL = new Uri(workspaceUri, resp.BrowserBaseURL).GetLeftPart(UriPartial.Path);
      var notificationServiceBaseURL = new Uri(workspaceUri, resp.NotificationServiceBaseURL).GetLeftPart(UriPartial.Path);
      var baseURLValidUntil = DateTimeOffset.FromUnixTimeSeconds(resp.BaseURLValidUntil).LocalDateTime;

      var conf = new OzConf_MyOzekiAppConfig
      {
        WorkspaceUrl = workspaceUrl,
        BrowserBaseUrl = browserBaseURL,
        NotificationServiceBaseUrl = notificationServiceBaseURL,
        BaseURLValidUntil = baseURLValidUntil,
      };
      return conf;
    }

    /// <summary>
    /// Rebuilds the query of workspaceUrl from scratch, so any query it already had is dropped. srv
    /// and api come first, then the extra pairs. For apiName notificationlist and an empty
    /// collection, the query is srv=android&amp;api=notificationlist.
    /// </summary>
    private string getApiUrl(string workspaceUrl, string apiName, NameValueCollection query)
    {
      var nvc = new NameValueCollection(2 + query.Count)
      {
        {"srv", "android"},
        {"api", OzHttpUtility.UrlEncode(apiName)},
        query
      };
      var ub = new UriBuilder(workspaceUrl);
      // Values are URL-encoded here, while keys are used as given. A key added twice appears once,
      // with its values joined by the NameValueCollection indexer.
      ub.Query = string.Join("&", nvc.AllKeys.Select(k => k + "=" + OzHttpUtility.UrlEncode(nvc[k])));
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Generated API URL: " + ub.Uri.ToString());
      return ub.Uri.ToString();
    }

    /// <summary>
    /// Maps the OS type to the platform label sent in the app-init query; any other OS gives
    /// unknown.
    /// </summary>
    private string getPlatformLabel()
    {
      switch (OzDeviceDescriptionHelper.Instance.OsType)
      {
        case OsType.Win:
          return "windows";
        case OsType.Linux:
          return "linux";
        default:
          return "unknown";
      }
    }

    /// <summary>
    /// Called from the constructor after both log sources exist. Each source gets its own file
    /// consumer in a P2PMyOzeki folder, and the consumers are kept in the public fields.
    /// </summary>
    private void setupLogging()
    {
      var configFileClient = new OzLogConsumerFileConfig(Path.Combine("P2PMyOzeki", "client.txt"));
      LogConsumerClient = new OzLogConsumerFile(configFileClient);
      OzSystemLogger.RegisterLogConsumer(_logSourceClient, LogConsumerClient);
      var configFileHttp = new OzLogConsumerFileConfig(Path.Combine("P2PMyOzeki", "http.txt"));
      LogConsumerHttp = new OzLogConsumerFile(configFileHttp);
      OzSystemLogger.RegisterLogConsumer(_logSourceHttp, LogConsumerHttp);
    }

    /// <summary>
    /// Reads the previous server config before downloading, so fireEventIfAiShortcutOptionsChanged
    /// can compare old and new values. The event is raised before the new configs are stored. If
    /// the download fails, nothing is stored and the old configs remain.
    /// </summary>
    private bool updateNotificationChannelList(out string error)
    {
      var previousServerConfig = OzConfigManager.Instance.Select<OzConf_MyOzekiServerConfig>("MyOzeki Server config");
      if (!downloadNotificationChannelList(out var confNotification, out var confServer, out error))
      {
        return false;
      }

      fireEventIfAiShortcutOptionsChanged(previousServerConfig, confServer);

      confNotification.ID = "MyOzeki Notification config";
      confServer.ID = "MyOzeki Server config";
      OzConfigManager.Instance.AddOrUpdate(confNotification);
      OzConfigManager.Instance.AddOrUpdate(confServer);
      OzLogger.Log(_logSourceClient, LogLevel.Info, "updateNotificationChannelList completed successfully.");
      return true;
    }

    /// <summary>
    /// POSTs the hashed API key and device data to the channel-list URL and builds both configs
    /// from one reply. Exceptions, including a missing user or app config reported by the URL and
    /// hash helpers, are returned as false with both outputs null.
    /// </summary>
    private bool downloadNotificationChannelList(out OzConf_MyOzekiNotificationConfig notificationConf, out OzConf_MyOzekiServerConfig serverConf, out string error)
    {
      try
      {
        var url = getUrlNotificationChannelList();
        var req = new OzPDU_MyOzeki_NotificationChannelListReq
        {
          ApiKeyHash = getApiKeyHash(),
          DeviceId = CyneTraStrings.md5(OzFeatureMyComputer.StationID),
          DeviceName = OzFeatureMyComputer.StationID,
          AppVersion = OzFeatureMyComputer.MasterVersion.ToString()
        };
        var resp = makeRequestPost<OzPDU_MyOzeki_NotificationChannelListResp>(url, req, out var downParams);
        notificationConf = createConfigNotification(downParams.ResponseUrl, resp);
        serverConf = createConfigServer(resp);
        OzLogger.Log(_logSourceClient, LogLevel.Info, "downloadNotificationChannelList completed successfully.");
        error = null;
        return true;
      }
      catch (Exception ex)
      {
        error = "Could not download notification channel list. " + ex.Message;
        OzLoggerAdvanced.LogException(_logSourceClient, ex, "Could not download notification channel list. ");
        notificationConf = null;
        serverConf = null;
        return false;
      }
    }

    /// <summary>
    /// Resolves the list, channel-list and viewed endpoints against the channel-list response URL
    /// and keeps their query strings, unlike createConfigApp, which cuts them. Id stores the
    /// server's configuration ID, which downloadNotificationList compares with each list reply's
    /// ChannelConfigurationID.
    /// </summary>
    private OzConf_MyOzekiNotificationConfig createConfigNotification(string baseUrl, OzPDU_MyOzeki_NotificationChannelListResp resp)
    {
      var baseUri = new Uri(baseUrl);
      var listUrl = new Uri(baseUri, resp.Configuration.ListUrl).GetLeftPart(UriPartial.Query);
      var channelUrl = new Uri(baseUri, resp.Configuration.ChannelListUrl).GetLeftPart(UriPartial.Query);
      var viewedUrl = new Uri(baseUri, resp.Configuration.viewedUrl).GetLeftPart(UriPartial.Query);

      var conf = new OzConf_MyOzekiNotificationConfig
      {
        ID = "MyOzeki Notification config",
        Id = resp.ConfigurationId,
        ListUrl = listUrl,
        ChannelListUrl = channelUrl,
        ViewedUrl = viewedUrl
      };
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Notification config created successfully.");
      return conf;
    }

    /// <summary>
    /// Copies the UDP, HTTP polling and AI shortcut settings from the reply without change.
    /// </summary>
    private OzConf_MyOzekiServerConfig createConfigServer(OzPDU_MyOzeki_NotificationChannelListResp resp)
    {
      var conf = new OzConf_MyOzekiServerConfig
      {
        ID = "MyOzeki Server config",
        UdpClientEnabled = resp.Configuration.UdpClientEnabled,
        UdpServerAddress = resp.Configuration.UdpServerAddress,
        UdpServerPort = resp.Configuration.UdpServerPort,
        UdpPingInterval = resp.Configuration.UdpPingInterval,
        HttpPollingEnabled = resp.Configuration.HttpPollingEnabled,
        HttpPollingInterval = resp.Configuration.HttpPollingInterval,
        AiShortcutUrl = resp.Configuration.AiShortcutUrl,
        AiShortcutEnabled = resp.Configuration.AiShortcutEnabled,
      };
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Server config created successfully.");
      return conf;
    }

    /// <summary>
    /// Before any notification config is stored, the URL is built from the app config's
    /// notification service base; afterwards, the stored channel-list URL is used. Throws when the
    /// app config is needed but missing, and the caller's try block turns that into an error.
    /// </summary>
    private string getUrlNotificationChannelList()
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Retrieving URL for Notification Channel List.");
      if (!OzConfigManager.Instance.ContainsKey("MyOzeki Notification config"))
      {
        var appConfig = OzConfigManager.Instance.Select<OzConf_MyOzekiAppConfig>("MyOzeki App config");
        if (appConfig == null)
        {
          throw new Exception("App config is null.");
        }
        return getApiUrl(appConfig.NotificationServiceBaseUrl, API_NAME_NOTIFICATION_CHANNELLIST, new NameValueCollection());
      }

      return OzConfigManager.Instance.Select<OzConf_MyOzekiNotificationConfig>("MyOzeki Notification config").ChannelListUrl;
    }

    /// <summary>
    /// Raises OnAiShortcutOptionsChanged when there was no previous server config or the enabled
    /// flag changed. A changed URL with the same flag raises nothing, and a null URL in the new
    /// config suppresses the event altogether.
    /// </summary>
    private void fireEventIfAiShortcutOptionsChanged(OzConf_MyOzekiServerConfig previousServerConfig, OzConf_MyOzekiServerConfig confServer)
    {
      if (confServer.AiShortcutUrl == null)
      {
        OzLogger.Log(_logSourceClient, LogLevel.Error, "AiShortcutUrl is null, skipping event.");
        return;
      }

      if (previousServerConfig != null && previousServerConfig?.AiShortcutEnabled == confServer?.AiShortcutEnabled)
      {
        return;
      }

      OzEventArgsExtension.Raise(OnAiShortcutOptionsChanged, this, new OzEventArgs<string, bool>(confServer.AiShortcutUrl, confServer.AiShortcutEnabled));

      OzLogger.Log(_logSourceClient, LogLevel.Info, $"AiShortcutEnabled value changed to: {confServer.AiShortcutEnabled}");
    }

    /// <summary>
    /// Raised with the decrypted notifications whenever a non-empty list arrives, before they are
    /// saved.
    /// </summary>
    public event EventHandler<OzEventArgs<OzMyOzekiNotification[]>> OnNotificationsReceived;

    /// <summary>
    /// Behaves exactly like startClientIfEnabled, which already stops any running client first.
    /// </summary>
    private void restartNotificationClientIfEnabled()
    {
      startClientIfEnabled();
    }

    /// <summary>
    /// Always stops the current client first, so repeated calls never leave two clients running. A
    /// new client starts only when a server config exists with UdpClientEnabled set. It uses that
    /// config's address, port and ping interval together with the hashed station ID.
    /// </summary>
    private void startClientIfEnabled()
    {
      stopClient();
      var serverConf = OzConfigManager.Instance.Select<OzConf_MyOzekiServerConfig>("MyOzeki Server config");
      if (serverConf == null || !serverConf.UdpClientEnabled)
      {
        return;
      }

      _client = new OzMyOzekiNotificationClient
        (serverConf.UdpServerAddress, serverConf.UdpServerPort, CyneTraStrings.md5(OzFeatureMyComputer.StationID), serverConf.UdpPingInterval);
      _client.OnTaskReceived += client_OnTaskReceived;
      _client.Start();
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Notification client started successfully.");
    }

    /// <summary>
    /// Detaches the task handler, stops the client and clears the field; does nothing when no
    /// client runs.
    /// </summary>
    private void stopClient()
    {
      if (_client == null)
      {
        return;
      }

      _client.OnTaskReceived -= client_OnTaskReceived;
      _client.Stop();
      _client = null;
      OzLogger.Log(_logSourceClient, LogLevel.Info, "Notification client stopped successfully.");
    }

    /// <summary>
    /// Decrypts the private key once per batch of tasks. Only tasks named downloadnotif are acted
    /// on and others are ignored; each downloadnotif in one batch triggers its own download.
    /// </summary>
    private void client_OnTaskReceived(object sender, OzEventArgs<string[]> e)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Task(s) received");
      if (!getUserPrivateKey(out var rsaEncrypt))
      {
        return;
      }

      foreach (var task in e.Item)
      {
        if (task == "downloadnotif")
        {
          handleTaskDownloadNotif(rsaEncrypt);
        }
      }
    }

    /// <summary>
    /// Downloads without forcing a restart. Errors are already logged inside
    /// downloadNotificationList, so only a null reply is checked here. A reply with no entries
    /// leaves stored notifications untouched.
    /// </summary>
    private void handleTaskDownloadNotif(OzRSAEncrypt rsaEncrypt)
    {
      downloadNotificationList(OzMyOzekiNotificationManager.Instance.Keys().ToArray(), out var resp, out _);
      if (resp == null)
      {
        return;
      }

      if (resp.Entries.Count() > 0)
      {
        createAndDisplayNotification(resp, rsaEncrypt);
      }
    }

    /// <summary>
    /// Decrypts the title, content and URL of every entry with the user's RSA key, and copies ID,
    /// channel and timestamp unchanged. Listeners are notified first, then the notifications are
    /// saved. Any stored notification whose ID is not in the reply's UnviewedIDs is then removed,
    /// including entries just saved if the reply did not list them as unviewed.
    /// </summary>
    private void createAndDisplayNotification(OzPDU_MyOzeki_NotificationListResp resp, OzRSAEncrypt rsaEncrypt)
    {
      var notifications = resp.Entries.Select(entry => new OzMyOzekiNotification
      {
        ID = entry.ID,
        ChannelID = entry.ChannelID,
        Timestamp = entry.Timestamp,
        Title = rsaEncrypt.DecryptJS(entry.Title),
        Content = rsaEncrypt.DecryptJS(entry.Content),
        URL = rsaEncrypt.DecryptJS(entry.URL),
      }).ToArray();
      OzLogger.Log(_logSourceClient, LogLevel.Info, $"Created {notifications.Length} notifications.");

      callOnNotificationsReceived(notifications);
      saveReceivedNotifications(notifications, resp.UnviewedIDs);
    }

    private void callOnNotificationsReceived(OzMyOzekiNotification[] s)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Raising OnNotificationsReceived event and showing notification.");
      OzEventArgsExtension.Raise(OnNotificationsReceived, this, new OzEventArgs<OzMyOzekiNotification[]>(s));
    }

    /// <summary>
    /// POSTs the known IDs with the hashed key and device data. It refreshes the channel list and
    /// restarts the UDP client when no notification config exists, when its Id differs from the
    /// reply's ChannelConfigurationID, or when a restart is forced. A failed refresh returns false
    /// even though resp is already filled.
    /// </summary>
    private bool downloadNotificationList(string[] knownIDs, out OzPDU_MyOzeki_NotificationListResp resp, out string error, bool forceRestartNotifClient = false)
    {
      try
      {
        var url = getUrlNotificationList();
        var req = new OzPDU_MyOzeki_NotificationListReq
        {
          ApiKeyHash = getApiKeyHash(),
          DeviceID = CyneTraStrings.md5(OzFeatureMyComputer.StationID),
          DeviceName = OzFeatureMyComputer.StationID,
          AppVersion = OzFeatureMyComputer.MasterVersion.ToString(),
          KnownIDs = knownIDs,
        };
        resp = makeRequestPost<OzPDU_MyOzeki_NotificationListResp>(url, req, out var downParams);
        var notificationConf = OzConfigManager.Instance["MyOzeki Notification config"] as OzConf_MyOzekiNotificationConfig;

        // On first use no notification config exists yet, so the first list request always
        // triggers a channel-list download.
        if (notificationConf == null || notificationConf.Id != resp.ChannelConfigurationID || forceRestartNotifClient)
        {
          if (!updateNotificationChannelList(out error))
          {
            return false;
          }
          restartNotificationClientIfEnabled();
        }

        error = null;
        OzLogger.Log(_logSourceClient, LogLevel.Info, "Downloaded notification list: " + resp.ChannelConfigurationID);
        return true;
      }
      catch (Exception ex)
      {
        resp = null;
        error = "Could not download notification list. " + ex.Message;
        OzLoggerAdvanced.LogException(_logSourceClient, ex, "Could not download notification list. ");
        return false;
      }
    }

    /// <summary>
    /// Throws when no user config is stored. Every caller runs it inside a try block, so the
    /// exception becomes a failed request.
    /// </summary>
    private string getApiKeyHash()
    {
      var conf = OzConfigManager.Instance["MyOzeki User config"] as OzConf_MyOzekiUserConfig;
      if (conf == null)
      {
        throw new Exception("User config is null.");
      }
      return CyneTraStrings.sha512(CyneTraStrings.FromHexStringToBytes(OzFeatureEncryption.Decrypt(conf.ApiKeyEncrypted)));
    }

    /// <summary>
    /// Uses the same fallback as getUrlNotificationChannelList, but for the list endpoint.
    /// </summary>
    private string getUrlNotificationList()
    {
      if (!OzConfigManager.Instance.ContainsKey("MyOzeki Notification config"))
      {
        var appConfig = OzConfigManager.Instance["MyOzeki App config"] as OzConf_MyOzekiAppConfig;
        if (appConfig == null)
          throw new Exception("App config is null.");

        var url = getApiUrl(appConfig.NotificationServiceBaseUrl, API_NAME_NOTIFICATION_LIST, new NameValueCollection());
        return url;
      }
      return OzConfigManager.Instance.Select<OzConf_MyOzekiNotificationConfig>("MyOzeki Notification config").ListUrl;
    }

    /// <summary>
    /// AddOrUpdate replaces any stored notification with the same ID; the cleanup pass then runs
    /// against the reply's unviewed list.
    /// </summary>
    private void saveReceivedNotifications(OzMyOzekiNotification[] notifications, string[] UnviewedIDs)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, $"Saving {notifications.Length} received notifications.");
      foreach (var notif in notifications)
      {
        OzMyOzekiNotificationManager.Instance.AddOrUpdate(notif);
      }
      removeViewedNotifications(UnviewedIDs);
    }

    /// <summary>
    /// Removes every stored notification whose ID is missing from UnviewedIDs, so an empty array
    /// removes all of them.
    /// </summary>
    private void removeViewedNotifications(string[] UnviewedIDs)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, "Removing viewed notifications.");
      foreach (var id in OzMyOzekiNotificationManager.Instance.Keys())
      {
        if (!UnviewedIDs.Contains(id))
        {
          OzMyOzekiNotificationManager.Instance.Remove(id);
          OzLogger.Log(_logSourceClient, LogLevel.Info, "Notification removed from disk: ID=" + id);
        }
      }
    }

    /// <summary>
    /// Runs the reporting as a job on OzFeatureBackground's CPU sync runner, under a fixed job
    /// name.
    /// </summary>
    public void ReportViewedNotifications(DateTime time, string[] notificationIds)
    {
      OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzMyOzekiClient/ReportViewedNotifications", () =>
      {
        reportViewedNotificationsInBackground(time, notificationIds);
      });
    }

    /// <summary>
    /// Gives every ID the same Unix timestamp taken from time, removes those notifications locally,
    /// then uploads. Because removal comes first, a failed upload is only logged and the
    /// notifications stay removed. Duplicate IDs make ToDictionary throw before anything is
    /// removed.
    /// </summary>
    private void reportViewedNotificationsInBackground(DateTime time, string[] notificationIds)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, $"Reporting viewed notifications at {time}. Notification IDs: {string.Join(", ", notificationIds)}");
      var timestampById = notificationIds.ToDictionary(notificationID => notificationID, notificationID => OzDateTime.DateTimeToUnix(time));
      foreach (var id in notificationIds)
      {
        OzMyOzekiNotificationManager.Instance.Remove(id);
      }
      uploadNotificationViewingTimestamps(timestampById, out var error);
    }

    /// <summary>
    /// Sends one entry per notification with its viewing timestamp. The status reply is parsed only
    /// to confirm success, and any failure is returned as false with an error.
    /// </summary>
    private bool uploadNotificationViewingTimestamps(Dictionary<string, long> timestampByNotificationID, out string error)
    {
      OzLogger.Log(_logSourceClient, LogLevel.Debug, $"Preparing to upload notification viewing timestamps. Count: {timestampByNotificationID.Count}");
      try
      {
        var url = getUrlNotificationViewed();
        var req = new OzPDU_MyOzeki_NotificationViewedReq
        {
          ApiKeyHash = getApiKeyHash(),
          DeviceID = CyneTraStrings.md5(OzFeatureMyComputer.StationID),
          DeviceName = OzFeatureMyComputer.StationID,
          AppVersion = OzFeatureMyComputer.MasterVersion.ToString(),
          Entries = timestampByNotificationID
          .Select(kvp => new OzPDU_MyOzeki_NotificationViewedEntry { ID = kvp.Key, Timestamp = kvp.Value }).ToArray()
        };
        var resp = makeRequestPost<OzPDU_MyOzeki_StatusResp>(url, req, out var downParams);
        error = null;
        OzLogger.Log(_logSourceClient, LogLevel.Info, "Notification viewing timestamps uploaded successfully.");
        return true;
      }
      catch (Exception ex)
      {
        error = "Could not upload notification viewing timestamps. " + ex.Message;
        OzLoggerAdvanced.LogException(_logSourceClient, ex, "Could not upload notification viewing timestamps. ");
        return false;
      }
    }

    /// <summary>
    /// Uses the same fallback as the other endpoint helpers, for the viewed endpoint.
    /// </summary>
    private string getUrlNotificationViewed()
    {
      if (!OzConfigManager.Instance.ContainsKey("MyOzeki Notification config"))
      {
        var appConfig = OzConfigManager.Instance.Select<OzConf_MyOzekiAppConfig>("MyOzeki App config");
        if (appConfig == null)
        {
          throw new Exception("App config is null.");
        }
        var url = getApiUrl(appConfig.NotificationServiceBaseUrl, API_NAME_NOTIFICATION_VIEWED, new NameValueCollection());
        return url;
      }
      return OzConfigManager.Instance.Select<OzConf_MyOzekiNotificationConfig>("MyOzeki Notification config").ViewedUrl;
    }

    /// <summary>
    /// Runs startup as a job on OzFeatureBackground's CPU sync runner.
    /// </summary>
    public void Start()
    {
      OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzMyOzekiClient/Start", startInBackground);
    }

    /// <summary>
    /// Does nothing until a user config exists. Otherwise it repeats the login flow without forcing
    /// a restart: download, decrypt and show any entries, then start the UDP client. A failed
    /// download or a missing key returns before the client is started.
    /// </summary>
    public void startInBackground()
    {
      if (!OzConfigManager.Instance.ContainsKey("MyOzeki User config"))
      {
        return;
      }

      if (!downloadNotificationList(OzMyOzekiNotificationManager.Instance.Keys().ToArray(), out var resp, out var downloadNotificationListError))
      {
        return;
      }

      if (!getUserPrivateKey(out var rsaEncrypt) || resp == null)
      {
        return;
      }

      if (resp.Entries.Count() > 0)
      {
        createAndDisplayNotification(resp, rsaEncrypt);
      }

      startClientIfEnabled();
    }

    public void Stop()
    {
      stopClient();
    }

    /// <summary>
    /// Double-checked lock. The unlocked read skips locking once the instance exists, and the
    /// second check inside the lock stops two threads from each creating one.
    /// </summary>
    public static OzMyOzekiClient Instance
    {
      get
      {
        if (_instance != null)
        {
          return _instance;
        }

        lock (_sync)
        {
          if (_instance != null)
          {
            return _instance;
          }

          _instance = new OzMyOzekiClient();
          return _instance;
        }
      }
    }

    /// <summary>
    /// The log sources must exist before setupLogging registers file consumers for them.
    /// </summary>
    private OzMyOzekiClient()
    {
      _logSourceClient = OzLogSource.Create("MyOzekiClient");
      _logSourceHttp = OzLogSource.Create("MyOzekiHttp");
      setupLogging();
    }

    /// <summary>
    /// Builds GET parameters with a JSON content type. downParams is handed back so callers can
    /// read the response URL.
    /// </summary>
    private T makeRequestGet<T>(string url, out OzHttpDownloadParams downParams)
    {
      downParams = new OzHttpDownloadParams
      {
        RequestMethod = HTTPRequestMethod.GET,
        Url = url
      };
      downParams.SetContentTypeToJSON();

      OzLogger.Log(_logSourceHttp, LogLevel.Debug, "[GET] URL: " + url);
      return makeRequest<T>(downParams);
    }

    /// <summary>
    /// Serializes req to JSON and sends it as the POST body.
    /// </summary>
    private T makeRequestPost<T>(string url, object req, out OzHttpDownloadParams downParams)
    {
      var reqData = OzSerialize.SerializeNJSON(req);
      downParams = new OzHttpDownloadParams
      {
        RequestMethod = HTTPRequestMethod.POST,
        Url = url
      };
      downParams.SetContentTypeToJSON();
      downParams.PostData = reqData;

      OzLogger.Log(_logSourceHttp, LogLevel.Debug, "[POST] URL: " + url);
      return makeRequest<T>(downParams);
    }

    /// <summary>
    /// Turns every outcome other than a parsable 200 reply into an exception: a transport failure,
    /// an empty or unparsable body, or any other status. For other statuses the body is parsed as
    /// an error reply, and its message and code go into the exception text. A 200 body is
    /// deserialized into T and returned.
    /// </summary>
    private T makeRequest<T>(OzHttpDownloadParams downParams)
    {
      if (!OzHttpClient.HttpDownloadUsingHttpClient(downParams))
      {
        OzLogger.Log(_logSourceHttp, LogLevel.Error, "[HTTP Error] " + downParams.Error);
        throw new Exception("HTTP request error. " + downParams.Error);
      }

      if (downParams.ResponseStatusCode == HttpStatusCode.OK)
      {
        OzLogger.Log(_logSourceHttp, LogLevel.Debug, "[HTTP Response OK] " + downParams.ResponseUrl);
        if (!OzSerialize.DeserializeNJSON(downParams.ResponseString, out T resp, out var msg))
        {
          if (string.IsNullOrEmpty(downParams.ResponseString))
          {
            throw new Exception("HTTP response is empty.");
          }
          throw new Exception("Could not deserialize response. " + msg + " Response: " + CyneTraStrings.GetFrontWithDots(downParams.ResponseString, 256));
        }
        return resp;
      }

      // Any status other than 200 is read as an error reply body.
      if (!OzSerialize.DeserializeNJSON(downParams.ResponseString, out OzPDU_MyOzeki_ErrorResp errorResp, out var dmsg))
      {
        if (string.IsNullOrEmpty(downParams.ResponseString))
        {
          throw new Exception("HTTP response is empty.");
        }
        throw new Exception("Could not deserialize error response. " + dmsg + " Response: " + CyneTraStrings.GetFrontWithDots(downParams.ResponseString, 256));
      }
      OzLogger.Log(_logSourceHttp, LogLevel.Error, "Error response received. " + errorResp.ErrorMessage + " Error code: " + errorResp.ErrorCode);
      throw new Exception("Error response received. " + errorResp.ErrorMessage + " Error code: " + errorResp.ErrorCode);
    }

  }
}
