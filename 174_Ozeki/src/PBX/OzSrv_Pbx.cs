/*
 * Hosts the PBX as a single persisted service: a singleton, found or created on first use, holds
 * five configuration sections and builds an OzPBX from them on connect. Start checks the RTP
 * range, registers dependency-graph constructors, creates and starts the PBX, then starts the
 * call, dial plan, configurator, music-on-hold and service-extension parts, and reports connected
 * or disconnected. Stop tears the PBX down, stops those parts and always reports disconnected.
 * Successful SIP logins are mapped to connection objects, and a PBX extension connection is
 * created when none with that name exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("PBX service", ShortName = "PBX")]
    [OzA_Description("The PBX service allows you to make and manage VoIP calls over the Internet.")]
    [OzA_Icon("oz-pbxservice-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your PBX service.")]
    [DataContract (Name ="OzSrv_Pbx", Namespace ="Ozeki.PBX")]
    public class OzSrv_Pbx : OzSrv, IOzSingleInstance, Ozeki.IOzConfigProvider
    {
        #region Instance
        /// <summary>
        /// Double-checked singleton: the unlocked check skips the lock once an instance is set, and
        /// the second check inside the lock stops two threads from both creating one.
        /// </summary>
        static OzSrv_Pbx _instance;
        static readonly object _sync = new object();
        public static OzSrv_Pbx Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance != null)
                        {
                            return _instance;
                        }

                        _instance = GetInstnace();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Reuses the first OzSrv_Pbx already held by the service manager. Only when there is none
        /// is a new one created and added to the manager.
        /// </summary>
        private static OzSrv_Pbx GetInstnace()
        {
            OzQuery<OzSrv> result = OzSrvManager.Instance.Select();
            OzSrv_Pbx farm;
            List<OzSrv> farms =
                result.Where(x => x is OzSrv_Pbx).Query();
            if (farms.Count == 0)
            {
                farm = new OzSrv_Pbx();
                OzSrvManager.Instance.Add(farm);
                return farm;
            }
            farm = farms[0] as OzSrv_Pbx;
            return farm;
            
        }
        #endregion Instance

        /// <summary>
        /// Null until startPbx runs, and set back to null by stopPbx; every Start builds a new
        /// OzPBX.
        /// </summary>
        public OzPBX Pbx;
        /// <summary>
        /// Lock for Start and Stop. It is created in PerformLoadedOrCreated, so that hook must have
        /// run before Start or Stop, because lock needs a non-null object.
        /// </summary>
        private object _connectObject;

        /// <summary>
        /// Virtual, so a subclass can supply a different provider; by default the provider selected
        /// in the service configuration is used.
        /// </summary>
        protected virtual OzAuthenticationProvider GetAuthenticationProvider()
        {
            return Conf_PbxService.AuthProvider.Item;
        }

        #region IOzService interface
        [DataMember]
        [OzA_NiceTypeName("PBX service config")]
        [OzA_Form("PBX service")]
        public OzConf_Srv_Pbx Conf_PbxService { get; set; }

        [DataMember]
        [OzA_NiceTypeName("PBX VoIP config")]
        [OzA_Form("PBX VoIP")]
        public OzConf_Pbx_VoIP Conf_Pbx_VoIP { get; set; }

        [DataMember]
        [OzA_NiceTypeName("PBX Call settings")]
        [OzA_Form("PBX Call settings")]
        public OzConf_Pbx_CallSettings Conf_Pbx_CallSettings { get; set; }

        [DataMember]
        [OzA_NiceTypeName("PBX Advanced settings")]
        [OzA_Form("PBX Advanced")]
        public OzConf_Pbx_Advanced Conf_Pbx_Advanced { get; set; }

        [DataMember]
        [OzA_NiceTypeName("PBX Extensions")]
        [OzA_Form("PBX Extensions")]
        public OzConf_Pbx_Extensions Conf_Pbx_Extensions { get; set; }

        /// <summary>
        /// Private, so this class creates instances only through GetInstnace. Each configuration
        /// section starts with its own defaults.
        /// </summary>
        private OzSrv_Pbx()
        {
            Conf_PbxService = new OzConf_Srv_Pbx();
            Conf_Pbx_VoIP = new OzConf_Pbx_VoIP();
            Conf_Pbx_CallSettings = new OzConf_Pbx_CallSettings();
            Conf_Pbx_Advanced = new OzConf_Pbx_Advanced();
            Conf_Pbx_Extensions = new OzConf_Pbx_Extensions();
        }

        protected override void PerformConnect()
        {
            Start();
        }

        /// <summary>
        /// The lock object is made here rather than in the constructor, so it also exists for
        /// instances that data contract deserialization restores without running the constructor.
        /// </summary>
        protected override void PerformLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformLoadedOrCreated(createAction);
            _connectObject = new object();
        }

        protected override void PerformDisconnect()
        {
            Stop();
        }

        protected override void createLogSource()
        {
            M.LogSource = OzFeaturePBX.Instance.M.LogSource;
        }
        #endregion IOzMainService interface

        /// <summary>
        /// Order matters. Dependency constructors are registered before the PBX is built, and the
        /// PBX exists before startServices reads its IConfigurator and ICallManagerExtensions.
        /// CallOnConnected runs last. On any exception the PBX is stopped, with its own failure
        /// only logged, and the service reports disconnected.
        /// </summary>
        public void Start()
        {
            lock (_connectObject)
            {
                try
                {
                    if (!checkPortRange())
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Invalid RTP port range!");
                        CallOnDisconnected();
                        return;
                    }
                    registerServices();
                    startPbx();
                    startServices();
                    CallOnConnected();
                }
                catch (Exception e)
                {
                    OzLoggerAdvanced.LogException(LogSource, e, "An error occured ");
                    try
                    {
                        stopPbx();
                    }
                    catch (Exception stopException)
                    {
                        OzLoggerAdvanced.LogException(LogSource, stopException, "An error occured ");
                    }
                    CallOnDisconnected();
                }
            }
        }

        /// <summary>
        /// A range passes only when the minimum is below the maximum and lies between 0 and 65535.
        /// Example: 10000–20000 passes, 20000–20000 fails because the minimum must be below the
        /// maximum, and -5–100 fails on the lower bound.
        /// </summary>
        private bool checkPortRange()
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "Checking RTP port range...");
            int startPort = Conf_Pbx_VoIP.MinRtpPort;
            int endPort = Conf_Pbx_VoIP.MaxRtpPort;
            if (startPort >= endPort || startPort < 0 || startPort > 65535)
            {
                return false;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Available RTP port range. UDP: " + startPort + "-" + endPort);
            return true;
        }

        /// <summary>
        /// Builds the PBX from the VoIP and service configuration, sets its authentication provider
        /// and subscribes to its login event, all before Pbx.Start, so the handler is attached
        /// before the PBX starts.
        /// </summary>
        private void startPbx()
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "    ",
                "Starting PBX service at\r\nservice port: " + Conf_Pbx_VoIP.SipServicePort +
                "\r\nsecure service port: " + Conf_Pbx_VoIP.SecureSipServicePort +
                "\r\npublic IP address: " + Conf_Pbx_VoIP.PublicIpAddress +
                "\r\nconfigured for: " + Conf_Pbx_VoIP.ListenedAddressList());
            
            Pbx = new OzPBX(Conf_Pbx_VoIP, Conf_PbxService);
            OzAuthenticationProvider authProvider = GetAuthenticationProvider();
            Pbx.SetAuthenticationProvider(authProvider);
            subscribeEvents();
            Pbx.Start();
        }

        /// <summary>
        /// Registers dependency-graph constructors for the call, extension, backup and registration
        /// singletons. This runs before startPbx, whose OzPBX constructor already reads
        /// OzPbxCallManager.Instance.
        /// </summary>
        private void registerServices()
        {
            OzPbxActiveCallsManager.RegisterConstructorInDependencyGraph();
            OzPbxCallManager.RegisterConstructorInDependencyGraph();
            OzPbxExtensionFactory.RegisterConstructorInDependencyGraph();
            OzSipBackupService.RegisterConstructorInDependencyGraph();
            OzSIPExtensionRegisterContainer.RegisterConstructorInDependencyGraph();
            OzPbxExtensionManager.RegisterConstructorInDependencyGraph();
        }

        /// <summary>
        /// Creates the provider and trunk services and starts outside-line registration, then the
        /// dial plan. The call manager's session mode and the PBX's status checker and transfer
        /// filter are set before the call manager starts. The configurator feature is then pointed
        /// at this PBX's IConfigurator and configured; music on hold and service extensions come
        /// last.
        /// </summary>
        private void startServices()
        {
            OzVoipProviderService.CreateInstance();
            OzSipTrunkService.CreateInstance();
            
            OzOutsideLineRegistrator.Instance.Start();
            OzPbxDialPlan.CreateInstance(LogSource);
            OzPbxCallManager.Instance.SetSessionMode(Conf_Pbx_CallSettings);

            var ext = Pbx.GetPbxService<ICallManagerExtensions>();
            ext.ExtensionStatusChecker = new OzExtensionStatusChecker(LogSource);
            ext.TransferFilter = new OzTransferFilter();
            
            OzPbxCallManager.Instance.Start();

            OzFeaturePbxCallFactory.Instance.Connect();

            OzFeaturePbxConfigurator.Instance.SetCurrentPbxConfigurator(Pbx.GetPbxService<IConfigurator>());
            OzFeaturePbxConfigurator.Instance.Configure(Conf_Pbx_CallSettings, Conf_Pbx_VoIP);

            startMusicOnHold();
            startServiceExtensions();
        }

        private void startMusicOnHold()
        {
            OzPbxMusicOnHold.Instance.M.LogSource = LogSource;
            OzPbxMusicOnHold.Instance.SetConfig(Conf_Pbx_Advanced);
            OzPbxMusicOnHold.Instance.Start();
        }

        /// <summary>
        /// Connects each connection that is a service extension.
        /// </summary>
        private void startServiceExtensions()
        {
            var serviceExtensions = OzConnectionManager.Instance.Select().Where(x => x is OzC_PbxExtension_Service).Query();
            foreach (OzC serviceExtension in serviceExtensions)
            {
                serviceExtension.Connect();
            }
        }

        #region IOzService interface
        /// <summary>
        /// Stops the PBX before the supporting services. CallOnDisconnected sits in finally, so
        /// disconnected is reported even when stopping throws.
        /// </summary>
        public void Stop()
        {
            lock (_connectObject)
            {
                try
                {
                    stopPbx();
                    stopServices();
                }
                catch (Exception e)
                {
                    OzLoggerAdvanced.LogException(LogSource, e, "An error occured ");
                }
                finally
                {
                    CallOnDisconnected();
                }
            }
        }

        /// <summary>
        /// Unsubscribes first, while Pbx is still set, because unsubscribeEvents does nothing once
        /// Pbx is null. When no PBX exists nothing else is done.
        /// </summary>
        private void stopPbx()
        {
            unsubscribeEvents();

            if (Pbx == null)
            {
                return;
            }

            Pbx.StopGracefully();
            Pbx = null;
        }

        private void stopServices()
        {
            OzPbxServiceInstaller.Instance.Stop();
            
            OzOutsideLineRegistrator.Instance.Stop();
            OzPbxCallManager.Instance.Stop();

            OzFeaturePbxCallFactory.Instance.Disconnect();

            OzFeaturePbxConfigurator.Instance.Unconfigure();

            OzPbxMusicOnHold.Instance.Stop();
        }
        #endregion IOzMainService interface

        private void subscribeEvents()
        {
            if (Pbx == null)
            {
                return;
            }

            Pbx.OnLoginSuccessful += Pbx_OnLoginSuccessful;
        }

        private void unsubscribeEvents()
        {
            if (Pbx == null)
            {
                return;
            }

            Pbx.OnLoginSuccessful -= Pbx_OnLoginSuccessful;
        }

        /// <summary>
        /// Maps the logged-in extension ID to a connection. This fails only when a connection with
        /// that name exists but is not a PBX extension. The failure is logged here, but the
        /// authentication result is still success.
        /// </summary>
        private void Pbx_OnLoginSuccessful(object sender, OzEventArgs<ISIPExtension> e)
        {
            if (!RegisterExtensionAsC(e.Item.ExtensionID))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Login failed with username " + e.Item.ExtensionID + ". Could not find the associated connection.");
                return;
            }
 
            OzLogger.Log(M.LogSource, LogLevel.Debug, "Successful login with username " + e.Item.ExtensionID + ".");
        }


        /// <summary>
        /// Wraps FindOrCreateExtension, discards the extension it finds and returns only whether
        /// the call succeeded.
        /// </summary>
        protected bool RegisterExtensionAsC(string phoneNumber)
        {
            IOzPbxExtensionWithNumber extension;
            if (!FindOrCreateExtension(phoneNumber, out extension))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a connection whose name equals the number. If there is none, a new
        /// OzC_PbxExtension is added to the connection manager and returned as success. A match
        /// that is an IOzPbxExtensionWithNumber is returned as it is. Any other match is logged,
        /// extension is set to null and false is returned. Example: the first login of 1001 creates
        /// connection 1001, and later logins reuse it.
        /// </summary>
        public bool FindOrCreateExtension(string phoneNumber, out IOzPbxExtensionWithNumber extension)
        {
            var connection = OzConnectionManager.Instance.FirstOrDefault(x => x.Name == phoneNumber);
            if (connection == null)
            {
                var newConnection = new OzC_PbxExtension(phoneNumber);
                extension = newConnection;
                OzConnectionManager.Instance.Add(newConnection);
                return true;
            }

            if (!typeof(IOzPbxExtensionWithNumber).IsAssignableFrom(connection.GetType()))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Login failed with username " + phoneNumber + ". A connection with the same name exists, but it is not a PBX extension.");
                extension = null;
                return false;
            }
            
            extension = connection as IOzPbxExtensionWithNumber;
            return true;
        }
    }
}
