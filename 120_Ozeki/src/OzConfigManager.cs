using System;
using System.Linq.Expressions;


namespace Ozeki
{
    /// <summary>
    ///     This class and it's methods managing the configurations of the system.
    /// </summary>
    [OzA_NiceTypeName("General settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your system")]
    public class OzConfigManager : OzItemManager<OzConf>
    {
        /// <summary>
        ///     The default filenameprefix of the configuration files, "Conf".
        /// </summary>
        public const string Prefix = "Conf";

        /// <summary>
        ///     The configuration manager instance.
        /// </summary>
        private static OzConfigManager _instance;
        
        /// <summary>
        /// These will be stored in the foldes under the "Config" folder 
        /// </summary>
        protected virtual void InitMakePersistent(string product = "")
        {
            // The files go under the "Config" folder and "System" with the "Conf" prefix, and the
            // product argument is not used.
            MakePersistent("Config", "System", Prefix);
        }
        
        /// <summary>
        ///     Get the configuration by it's type.
        /// </summary>
        /// <typeparam name="T">The type of the configuration we are looking for</typeparam>
        /// <returns>The found and selected configuration</returns>
        public T SelectByType<T>() where T : OzConf, new()
        {
            // The stored ID of a config equals its type's nice type name, so that name is used to
            // find it.
            var id = OzEntityDescription<T>.Get.NiceTypeName;
            return Select<T>(id);
        }

        public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type,
            Expression<Func<OzConf, bool>> filter)
        {
            var package = base.Admin(entityDescription, type, filter);
            OzGPC_Grid<OzConf> grid = null;
            switch (type)
            {
                case OzAdminType.GridWithForm:
                {
                    var form = package as OzGPC_GWF<OzConf>;
                    grid = form.Grid;
                    break;
                }
                case OzAdminType.Grid:
                {
                    grid = package as OzGPC_Grid<OzConf>;
                    break;
                }
            }

            // Admin types other than the two grid cases get no filter.
            if (grid != null)
            {
                ParameterExpression s = Expression.Parameter(typeof (OzConf), "x");

                // The kernel and product init configs are hidden from the settings grid by
                // default.
                grid.FilterManager.Filter.Default = (Expression.Lambda<Func<OzConf, bool>>(
                    Expression.Not(
                      Expression.OrElse(
                        Expression.TypeIs(s, typeof (OzConf_Kernel)),
                        Expression.TypeIs(s, typeof (OzConf_ProductInit))
                       )
                     ),
                    s
                   ));
            }
            return package;
        }



        /// <summary>
        ///     It stores a simple name-value pair in the main config file under a special name of the key
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="value">The value</param>
        public void SaveStringInKernelConfig(string name, string value)
        {
            OzConf_KernelBase c = Select<OzConf_KernelBase>(OzConf_KernelBase.ConfigID);
            // The entry is inserted or overwritten, and the whole kernel config is then saved
            // through UpdateItem.
            c.KernelVariables.AddOrUpdate(name, value, (a, b) => { return value;});
            UpdateItem(c);
        }

        /// <summary>
        ///     It loads a simple name-value pair from the main config file.
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="defaultValue">The default value used in case of the var. doesn't exist</param>
        public string LoadStringFromKernelConfig(string name, string defaultValue)
        {
            OzConf_KernelBase c = Select<OzConf_KernelBase>(OzConf_KernelBase.ConfigID);
            // A missing key is written back with the default value, so after this call the stored
            // config always holds the name.
            if (c.KernelVariables.ContainsKey(name)) return c.KernelVariables[name];
            SaveStringInKernelConfig(name, defaultValue);
            return defaultValue;
        }

        protected override void CallOnItemUpdated(OzConf item, bool raiseEvent = true)
        {
            base.CallOnItemUpdated(item, raiseEvent);
        }

        public static OzConfigManager Instance
        {
            get {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzConfigManager();
                            // Persistence is set up inside the lock before the instance is
                            // published to other callers.
                            _instance.InitMakePersistent();
                        }
                    }
                }
                return _instance;
            }
        }

        protected OzConfigManager()
        {
            Name = "Config";
            ID = "System";
            // When config encryption is on, the key is derived from the hardware-based password.
            if (OzFeatureEncryption.EncryptConfigDirectory)
                SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
        }
        private static readonly object _sync = new object();



    }
}
