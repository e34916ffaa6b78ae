/*
 * Moves SIP extension registrations between the running SIP backup manager and the stored backup
 * configs kept by OzSipBackupConfigManager. The extension methods convert an endpoint's address
 * and port between the two shapes. Start restores stored configs into the manager once, and Stop
 * saves the live state once. An _isStarted flag checked under a shared lock makes repeated Start
 * or Stop calls do nothing. BackupSingleExtension refreshes one stored entry when an extension
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.VoIP;
using Ozeki.Network;

namespace Ozeki.PBX
{
    internal static class OzSipEndpointBackupInfoEx
    {
        internal static OzSipEndpointBackupConfig ToSipEndpointBackupConfig(this EndpointBackupInfo info)
        {
            return new OzSipEndpointBackupConfig(info.Address, info.Port);
        }

        internal static EndpointBackupInfo ToEndpointBackupInfo(this OzSipEndpointBackupConfig config)
        {
            return new EndpointBackupInfo()
            {
                Address = config.Address,
                Port = config.Port
            };
        }
    }

    public class OzSipBackupService : SIPBackupManager
    {
        private bool _isStarted;
        private static OzSipBackupService _instance;
        private static readonly object _sync = new object();

        public void BackupSingleExtension(ISIPExtension extension)
        { 
            // When the extension is a SIP phone extension, its live registration details are
            // copied onto it, and other kinds are skipped.
            OzC_PbxExtension_SipPhone sipPhone = OzPbxExtensionManager.Instance.GetExtension(extension.ExtensionID) as OzC_PbxExtension_SipPhone;
            if (sipPhone != null) {
                sipPhone.RegistrationDetails = extension;
            }
            SIPExtensionBackupInfo backupInfo = new SIPExtensionBackupInfo(extension);
            //Remove old settings that have the same identity
            OzSipBackupConfigManager.Instance.Remove(backupInfo.ExtensionID, true);
            OzSipBackupConfigManager.Instance.Add(backupInfo.ToSipExtensionBackupConfig());
        }

        /// <summary>
        /// Saves current phones back into PBX. It is usefull on server shutdown or migration from older versions
        /// </summary>
        public bool BackupAll()
        {
            lock (_sync)
            {
                SIPBackupInfo all = base.Backup();
                 // A null backup returns false before the store is cleared, so existing saved
                 // configs survive.
                 if (all == null) {
                     return false;
                 }
                // ToList converts every item before Clear runs, so a conversion error leaves the
                // store untouched.
                List<OzSipBackupConfig> items = all.Extensions.Select(x => x.ToSipExtensionBackupConfig()).ToList();
                OzSipBackupConfigManager.Instance.Clear();
                OzSipBackupConfigManager.Instance.Add(items);
                return true;
            }
        }

        /// <summary>
        /// Resotres all extensions, that have been saved.
        /// </summary>
        public void Restore()
        {
            lock (_sync)
            {
                IEnumerable<OzSipBackupConfig> configs = OzSipBackupConfigManager.Instance.Select().Query();
                SIPBackupInfo backupInfo = new SIPBackupInfo();
                List<SIPExtensionBackupInfo> infos = configs.Select(x => x.ToSipExtensionBackupInfo()).ToList();
                backupInfo.Extensions = infos;
                base.Restore(backupInfo);
            }
        }

        /// <summary>
        /// Method will restore saved extensions.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_isStarted)
                {
                    return;
                }
                // Restore takes the same lock again, which is allowed because Monitor locks are
                // re-entrant.
                this.Restore();
                _isStarted = true;
            }
        }

        /// <summary>
        /// Method will automatically save extensions.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_isStarted == false)
                {
                    return;
                }
                this.BackupAll();
                // The flag is cleared even when BackupAll returned false.
                _isStarted = false;
            }
        }

        public static OzSipBackupService Instance
        {
            // Returns null until CreateInstance has run.
            get { return _instance; }
        }

        private OzSipBackupService(DependencyContainer container) : base(container)
        {
            _isStarted = false;
        }

        public static void RegisterConstructorInDependencyGraph()
        {
            PBXDependencyGraph.SipBackupManagerConstructor = CreateInstance;
        }

        public static OzSipBackupService CreateInstance(DependencyContainer container)
        {
            // Each call builds a new service and replaces the stored instance.
            _instance = new OzSipBackupService(container);
            return _instance;
        }
    }
}
