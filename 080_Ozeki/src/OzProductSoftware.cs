/*
 * Represents a store software product whose descriptive properties read through to its software
 * product header, together with an ordered list of install actions that carry out installation.
 * Install runs the non-null actions in order, updates the item manager and raises
 * OnInstallationFinished. Uninstall runs the enabled actions in reverse and raises
 * OnUnInstallationFinished. Both report failures through the same events with an error message.
 * Package builds the actions once until Clean resets the packaged flag, and it hashes the name and
 * action IDs into the header MD5. A dependency string may start with a comma-separated platform
 * prefix followed by a colon; the dependency helpers strip that prefix or filter on it.
 */
using Ozeki.Ext.Business.Sales.SharedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Stores info about a software product within a store.
    /// </summary>
    [OzA_NiceTypeName("Software", ShortName = "Software", Plural = "Software")]
    [OzA_Icon("layers-image.svg")]
    [OzA_FormHeader(DescriptionLabel = "This is a software package you may install to your system.")]
    [OzA_Description("Software packages can be installed on your system. Check out the product descriptoin for each item to know what functionality they provide.")]
    [DataContract(Namespace = "Ozeki", Name = "OzProductSoftware")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Details)]
    public class OzProductSoftware : OzProduct, IOzLogSource, IOzTabpageProvider, IOzConfigProvider
    {
        public event EventHandler<OzEventArgs<bool, string>> OnInstallationFinished;
        /// <summary>
        /// The flags are set to installed before the event fires, even when isSucces is false, and
        /// a product update is raised after the event.
        /// </summary>
        public void CallOnInstallationFinished(bool isSucces, string errorMessage)
        {
            updateFlagsToInstalled();
            OnInstallationFinished.Raise(this, new OzEventArgs<bool, string>(isSucces, errorMessage));
            CallOnProductUpdated();
        }

        public event EventHandler<OzEventArgs<bool, string>> OnUnInstallationFinished;
        /// <summary>
        /// Clears the flags before raising the event, whatever the outcome, and then raises a
        /// product update.
        /// </summary>
        public void CallOnUnInstallationFinished(bool isSucces, string errorMessage)
        {
            updateFlagsToUnInstalled();
            OnUnInstallationFinished.Raise(this, new OzEventArgs<bool, string>(isSucces, errorMessage));
            CallOnProductUpdated();
        }

        /// <summary>
        ///   Number of dependencies applicable to all platforms. See also <see cref="DependencyCountOnPlatform"/>.
        /// </summary>
        public int DependencyCountAll
        {
            get
            {
                // A null dependency array counts as 0.
                if (ProductHeader.Dependencies == null)
                {
                    return 0;
                }

                return ProductHeader.Dependencies.Length;
            }
        }

        /// <summary>
        ///   Number of dependencies that can be applied to the actual platform. See also <see cref="DependenciesOnPlatform"/>.
        /// </summary>
        public int DependencyCountOnPlatform
        {
            get
            {
                var dependency = DependenciesOnPlatform;
                if (dependency == null)
                {
                    return 0;
                }

                return dependency.Length;
            }
        }

        /// <summary>
        ///   List of dependencies applicable to all platforms. See also <see cref="DependenciesOnPlatform"/>.
        /// </summary>
        public string[] DependenciesAll
        {
            // Prefixes are stripped but no platform filter is applied, so "win:Lib v1" appears
            // here as "Lib v1".
            get { return GetAllDependencies().ToArray(); }
        }

        /// <summary>
        ///   List of dependencies applicable to the actual platform.
        /// </summary>
        /// <remarks>
        ///   The value of this property is determined by the value of the <see cref="OzProduct.ProductHeader"/>.<see cref="OzProductHeader.Dependencies"/> property. 
        ///   If the current platform is applicable or not is determined by the dependency string. This logic 
        ///   is implemented in <see cref="GetGependencies"/>.
        /// </remarks>
        public string[] DependenciesOnPlatform
        {
            get
            {
                // Labels from CyneTraWindows.GetPlatformLabels are matched against each
                // dependency's prefix.
                var platforms = CyneTraWindows.GetPlatformLabels();

                return GetGependencies(platforms).ToArray();
            }
        }

        /// <summary>
        /// The list is presized to the dependency count. Everything up to and including the first
        /// colon is removed, so "win,linux:Lib v2" becomes "Lib v2", and an entry with no colon
        /// stays unchanged.
        /// </summary>
        public List<string> GetAllDependencies()
        {
            var depList = new List<string>(DependencyCountAll);

            if (DependencyCountAll == 0)
            {
                return depList;
            }

            foreach (var dep in ProductHeader.Dependencies)
            {
                var colonIndex = dep.IndexOf(':');
                var realName = colonIndex > -1 ? dep.Remove(0, colonIndex + 1) : dep;

                depList.Add(realName);
            }

            return depList;
        }

        /// <summary>
        /// An entry without a prefix applies to every platform and is kept. A prefixed entry is
        /// kept when any supplied platform appears in its comma-separated list, compared in lower
        /// case. For example, with platforms {"Win"}, "win,linux:Lib v2" is kept as "Lib v2" and
        /// "linux:Other v1" is dropped. Null or empty platforms return an empty list, even for
        /// entries without a prefix.
        /// </summary>
        public List<string> GetGependencies(string[] platforms)
        {
            var depList = new List<string>();

            if(platforms == null || platforms.Length == 0)
            {
                return depList;
            }

            if (ProductHeader.Dependencies == null || ProductHeader.Dependencies.Length == 0)
            {
                return depList;
            }

            foreach (var dep in ProductHeader.Dependencies)
            {
                var colonIndex = dep.IndexOf(':');

                if(colonIndex < 0)
                {
                    depList.Add(dep);
                    continue;
                }

                var depPlatforms = dep.ToLowerInvariant().Substring(0, colonIndex).Split(',');

                foreach (var platform in platforms)
                {
                    if (depPlatforms.Contains(platform.ToLowerInvariant()))
                    {
                        var realName = dep.Remove(0, colonIndex + 1);
                        depList.Add(realName);
                        // Stops after the first matching platform, so a dependency is added only
                        // once when several platforms match.
                        break;
                    }
                }
            }

            return depList;
        }

        /// <summary>
        /// Optional hook that Package invokes just before DoPackage.
        /// </summary>
        public Action ObfuscateAction;

        public override OzGPC ContainerActions
        {
            get
            {
                // A new actions control is built on each read and displayed as inline-block.
                var content = new OzGPC_ProductSoftwareActions(this);

                content.CSS.Box.Display = BoxDisplay.Inline_Block;
                content.CSSUpdate();

                return content;
            }
        }

        #region IOzLogSource implementation

        public OzLogSource LogSource
        {
            get { return OzFeatureInstaller.Instance.LogSource; }
        }

        /// <summary>
        /// Points the log source of this item and of each non-null action at the installer log, the
        /// same source that LogSource returns.
        /// </summary>
        public void EnableLogging()
        {
            base.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            foreach (OzInstallAction action in InstallActions)
            {
                if (action != null)
                    action.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            }

        }
        #endregion
        #region IOzTabpageProvider members
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // Appends Configure, Events and Help tabs after the base tabs, each only when this
            // instance implements the matching interface. The class declares IOzConfigProvider and
            // IOzLogSource, so the first two are always added; Help depends on a derived type
            // implementing IOzHelp.
            List<OzProvidedTabPage> retVal = base.GetTabs(r);

            var iConfigurable = this as IOzConfigProvider;
            if (iConfigurable != null)
            {
                retVal.Add(OzGPC_EntityDetails.createTab_Configure(iConfigurable));
            }

            var iLoggable = this as IOzLogSource;
            if (iLoggable != null)
            {
                retVal.Add(OzGPC_EntityDetails.createTab_Events(iLoggable));
            }

            var iHelp = this as IOzHelp;
            if (iHelp != null)
            {
                retVal.Add(OzGPC_EntityDetails.createTab_Help(iHelp));
            }

            return retVal;
        }
        #endregion


        [OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
        public List<OzInstallAction> InstallActions
        {
            get
            {
                // Created on first read, so the getter returns null only if the setter stored
                // null.
                if (_installActions == null)
                {
                    createInstallActions();
                }

                return _installActions;
            }
            set
            {
                _installActions = value;
            }
        }

        private List<OzInstallAction> _installActions;

        private void createInstallActions()
        {
            _installActions = new List<OzInstallAction>();
        }
        public OzProductSoftware()
        {
        }

        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Runs for both loaded and newly created items and derives the flags from the
            // installed manager's current state.
            updateFlags();
        }

        public List<OzProductSoftware> Dependencies;

        /// <summary>
        /// Set at the start of Package, before any work, so a failed packaging still counts as done
        /// until Clean is called.
        /// </summary>
        bool packaged = false;

        protected virtual void DoPackage()
        {
            // The hash input starts with the name, and each action that builds successfully
            // appends its ID.
            StringBuilder MD5Builder = new StringBuilder();

            MD5Builder.Append(Name);

            List<OzInstallAction> actions = InstallActions;

            OzLogger.Log(
                M.LogSource,
                LogLevel.Info,
                "***********************************************************************");
            OzLogger.Log(
                M.LogSource,
                LogLevel.Info,
                "* Packaging: " + ((OzManagedItemWithName)this).Name + " " + ProductHeader.Version + " (" + InstallActions.Count.ToString() + " actions)");
            OzLogger.Log(
                M.LogSource,
                LogLevel.Info,
                "***********************************************************************");


            int counter = 1;

            foreach (OzInstallAction installAction in actions)
            {
                // counter++ passes 1-based positions, so with 3 actions the log shows 1/3, 2/3 and
                // 3/3.
                packageInstallAction(counter++, actions.Count, installAction, MD5Builder);
            }
        }

        private void packageInstallAction(int counter, int totalCount, OzInstallAction installAction, StringBuilder MD5Builder)
        {
            installAction.M.LogSource = M.LogSource;

            // A failing action is logged and skipped. Its ID stays out of the hash, and the
            // remaining actions still build.
            try
            {
                OzLogger.Log(
                    M.LogSource,
                    LogLevel.Info,
                    "Packaging install action (" + counter.ToString() + "/" + totalCount.ToString() + ") " + installAction.ToString());

                installAction.Build();

                MD5Builder.Append(installAction.ID);
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    M.LogSource,
                    LogLevel.Error,
                    "Packaging failed for install action " + installAction.ToString() + ". " + ex.Message);
            }

            // Recomputed after every action, so after the loop it covers the name plus every built
            // ID. With zero actions the loop never runs and the previous MD5 stays in place.
            ProductHeader.MD5 = OzMD5.CalculateMD5(MD5Builder.ToString());
        }

        public int Rank
        {
            get { return ProductHeader.Rank; }
        }

        [OzA_SQLColumn("name")]
        public override string Name
        {
            get { return ProductHeader.Name; }
        }

        public string ThemeImage
        {
            get { return ProductHeader.ThemeImage; }
        }

        public List<string> Screenshots
        {
            // Null when the header has no pictures; otherwise a new list on each read.
            get { return ProductHeader.Pictures?.ToList(); }
        }

        public string[] Platforms
        {
            get { return ProductHeader.Platforms; }
        }

        public string Description
        {
            get { return ProductHeader.Description; }
        }

        [OzA_List("ShortDescription", Visible = OzVisibility.Hidden)]
        public string ShortDescription
        {
            get { return ProductHeader.ShortDescription; }
        }

        public string SpecificRequirements
        {
            get { return ProductHeader.Specifications; }
        }

        [OzA_ComboOption]
        [OzA_Order]
        public string NamePlusVersion
        {
            get { return ProductHeader.NamePlusVersion; }
        }

        /// <summary>
        /// A null postfix returns NamePlusVersion. Otherwise, for example, name "Tool", postfix
        /// "-x64" and version 1.2 give "Tool-x64 v1.2".
        /// </summary>
        public string GetNamePlusVersionWithPostfix(string namePostfix)
        {
            if (namePostfix == null)
            {
                return NamePlusVersion;
            }

            return Name + namePostfix + " v" + Version;
        }

        public virtual string Category
        {
            get { return ProductHeader.Category; }
        }

        public string DeveloperName
        {
            get { return ProductHeader.SellerName; }
        }

        public string DeveloperUrl
        {
            get { return ProductHeader.SellerUrl; }
        }

        public string ProductUrl
        {
            get { return ProductHeader.ProductUrl; }
        }

        public string ProductEmail
        {
            get { return ProductHeader.ProductEmail; }
        }

        public string LongDescription
        {
            get { return ProductHeader.LongDescription; }
        }

        public virtual int InstallActionCount
        {
            get { return InstallActions.Count; }
        }

        public string MD5
        {
            get { return ProductHeader.MD5; }
        }

        public string StoreURL
        {
            get { return ProductHeader.StoreURL; }
        }

        public string OpenURL
        {
            get { return ProductHeader.OpenURL; }
        }

        public bool IsProduct
        {
            get { return ProductHeader.IsProductForSale; }
        }

        public OzProductHeaderSoftware ProductHeaderSoftware
        {
            // Null when the header is not a software header.
            get { return ProductHeader as OzProductHeaderSoftware; }
            set { ProductHeader = value; }
        }

        /// <summary>
        /// Makes the base create a software header, which ProductHeaderSoftware then casts back.
        /// </summary>
        protected override OzProductHeader CreateHeader()
        {
            return new OzProductHeaderSoftware();
        }

        [DataMember]
        public List<OzInstallAction> Actions
        {
            get { return InstallActions.ToList(); }
            set { InstallActions.AddRange(value); }
        }

        /// <summary>
        /// An installed item gets only the heart flag. An uninstalled item that has a previous
        /// version known to the installed manager gets only the update flag. In any other case the
        /// existing flags are left unchanged.
        /// </summary>
        private void updateFlags()
        {
            var flags = new List<string>();

            if(!OzInstalledManager.Instance.IsInstalled(this))
            {
                OzProductSoftware oldVersion;
                if (OzInstalledManager.Instance.TryGetProductPreviousVersion(this, out oldVersion))
                {
                    flags.Add("update_available.svg");
                    ProductHeader.Flags = flags.ToArray();
                }
                return;
            }

            flags.Add("heart_red.svg");
            ProductHeader.Flags = flags.ToArray();
        }

        private void updateFlagsToInstalled()
        {
            var flags = new List<string>();

            flags.Add("heart_red.svg");
            ProductHeader.Flags = flags.ToArray();
        }

        private void updateFlagsToUnInstalled()
        {
            var flags = new List<string>();

            // Stores an empty array rather than null.
            ProductHeader.Flags = flags.ToArray();
        }

        public override string ToString()
        {
            return NamePlusVersion;
        }

        public void Clean()
        {
            packaged = false;
        }

        public void Package()
        {
            // Repeated calls log at Debug and return until Clean resets the flag.
            if (packaged)
            {
                OzLogger.Log(
                                M.LogSource,
                                LogLevel.Debug,
                                "Packaging not neccessary. Part already packaged. Part name: " + ((OzManagedItemWithName)this).Name);
                return;
            }

            try
            {

                packaged = true;

                // The optional hook runs before the actions are built. If it throws, DoPackage is
                // skipped and the error is logged under the installer source.
                ObfuscateAction?.Invoke();

                DoPackage();
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    OzFeatureInstaller.Instance.LogSource,
                    LogLevel.Error,
                    "Cannot package part " + ((OzManagedItemWithName)this).Name + ". " + ex.Message);
            }
        }

        protected void DoInstall()
        {
            // Actions run in list order. An exception from any action stops the loop and passes up
            // to Install.
            foreach (OzInstallAction installAction in InstallActions)
            {
                if (installAction == null)
                {
                    OzLogger.Log(
                                    M.LogSource,
                                    LogLevel.Warning,
                                    "Install action unknown. Not executed.");
                    // A null action is skipped and the remaining actions still run.
                    continue;
                }

                OzLogger.Log(
                                M.LogSource,
                                LogLevel.Debug,
                                "Install action: " + installAction.ToString());

                installAction.Install();
            }
        }

        public void Install()
        {
            try
            {
                OzLogger.Log(
                                M.LogSource,
                                LogLevel.Debug,
                                "Installing: " + ToString());
                DoInstall();

                // The item manager is updated only after all actions have run without throwing. If
                // the manager is not an OzItemManager, the update is skipped.
                OzItemManager im = M.GetItemManager() as OzItemManager;

                if (im != null)
                {
                    im.MasterUpdate(this, false);
                }

                CallOnInstallationFinished(true, "");
            }
            catch (Exception ex)
            {
                // A failure in an action or in the manager update is reported through the same
                // finish event with isSucces false and this message, so listeners must check the
                // flag.
                var errorMessage = "Cannot install or upgrade " + Name + ". " + ex.Message;

                OzLogger.Log(
                    OzFeatureInstaller.Instance.LogSource,
                    LogLevel.Error,
                    errorMessage);
                CallOnInstallationFinished(false, errorMessage);
            }
        }

        protected void DoUnInstall()
        {
            // A copy is reversed, leaving the stored order untouched. Actions are undone
            // last-first; unknown (null) actions and actions with uninstall disabled are skipped.
            List<OzInstallAction> reversedActions = InstallActions.ToList();
            reversedActions.Reverse();

            foreach (OzInstallAction installAction in reversedActions)
            {
                if (installAction != null && !installAction.UninstallDisabled)
                {
                    OzLogger.Log(
                                M.LogSource,
                                LogLevel.Debug,
                                "Uninstall action: " + installAction.ToString());

                    installAction.Uninstall();
                }
            }
        }

        public void Uninstall()
        {
            try
            {
                OzLogger.Log(
                                M.LogSource,
                                LogLevel.Debug,
                                "Uninstalling: " + ToString());
                // Success is raised only if no action threw. A throw midway leaves the remaining
                // reversed actions unrun and reports failure.
                DoUnInstall();
                CallOnUnInstallationFinished(true, "");
            }
            catch (Exception ex)
            {
                var errorMessage = "Cannot uninstall " + Name + ". " + ex.Message;

                OzLogger.Log(
                    OzFeatureInstaller.Instance.LogSource,
                    LogLevel.Error,
                    errorMessage);

                CallOnUnInstallationFinished(false, errorMessage);
            }
        }
    }
}
