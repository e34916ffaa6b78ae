/*
 * Keeps the app's configuration entries in a persistent singleton item manager. On the first read,
 * Instance builds the manager under a lock and then runs InitConfig, which writes the app name
 * onto the quick-start settings and calls their redirection step. The constructor sets the name
 * and ID, sets a hardware-derived security key when config encryption is on, and registers
 * persistence. CreateDefaultEntries lists quick-start, signature and communication settings. Grid
 * and GWF hide product-init entries from the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("Dialer settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Dialer APP")]
    public class OzBulkMessengerConfigManager : OzItemManager<OzConf>
    {
        private static readonly object _sync = new object();
        public const string AppName = "Bulk Messenger";

        #region Instance

        private static OzBulkMessengerConfigManager _instance;

        public static OzBulkMessengerConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBulkMessengerConfigManager();
                            // InitConfig runs once, only for the instance that was just created,
                            // while the lock is still held.
                            _instance.InitConfig();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion Instance

        protected OzBulkMessengerConfigManager()
        {
            Name = "Config";
            ID = "System";

            // The key is set before persistence is registered.
            if (OzFeatureEncryption.EncryptConfigDirectory == true)
                SetSecurityKey(ZaltaVel.PasswordFromHardwareID);

            base.MakePersistent(new string[] { "Config", "Dialer", "dialersetting_" });
        }

        private void InitConfig()
        {
            var query = this.Select();
            // If no entry is a quick-start setting, First throws InvalidOperationException.
            var qsConfig = query.Where(x => x is OzConf_QuickStartSettings).First() as OzConf_QuickStartSettings;
            if (qsConfig == null)
                return;

            qsConfig.AppName = AppName;
            qsConfig.UrlRedirection();
        }

        #region Init

        public override List<OzConf> CreateDefaultEntries()
        {
            return new List<OzConf>()
            {
                new OzConf_QuickStartSettings(),
                new OzConf_Signature("Signature config"),
                new OzConf_Communication("Default connections")//default connections
            };
  }

        public override OzGPC_Grid<OzConf> Grid(OzEntityDescription entityDescription = null, System.Linq.Expressions.Expression<Func<OzConf, bool>> filter = null)
        {
            // The caller's filter is not used; the grid always shows every entry except
            // product-init ones.
            return base.Grid(entityDescription, x => !(x is OzConf_ProductInit));
        }

        protected override OzGPC_GWF<OzConf> GWF(OzEntityDescription entityDescription, System.Linq.Expressions.Expression<Func<OzConf, bool>> filter = null)
        {
            var gwf = base.GWF(entityDescription);
            // The product-init exclusion is added to the filter list of the grid that base built,
            // and the filter argument is not passed on.
            gwf.Grid.Filter.Add(x => !(x is OzConf_ProductInit));
            return gwf;
        }

        public T SelectByType<T>() where T : OzConf, new()
        {
            // Looks the entry up by T's nice type name; for example, OzConf_Communication gives
            // "Communication settings".
            var label = OzEntityDescription<T>.Get.NiceTypeName;
            return base.Select<T>(label);
        }

        #endregion Init
    }
}
