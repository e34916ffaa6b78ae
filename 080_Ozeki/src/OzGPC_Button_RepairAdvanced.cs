/*
 * Provides a repair button that reruns the inherited install workflow for an already installed
 * product under the label "Repair", using orange control button classes by default. On click it
 * disables the button, then in a background CPU job logs a banner, looks up a store, and either
 * prepares the installation or shows a failure. LoadProgress restarts the same preparation when
 * the software is already in the install queue. Dependency collection goes to the install manager
 * for the software's name-plus-version. When installation finishes, the red class is swapped back
 * for the original class, the button is re-enabled and the progress bar is hidden.
 */
using Ozeki.Libs.Rest;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    ///   Performs a repair workflow.
    /// </summary>
    /// <seealso cref="OzGPC_Button_InstallAdvanced" />
    public class OzGPC_Button_RepairAdvanced : OzGPC_Button_InstallAdvanced
    {
        private readonly OzProductSoftware _productInstalled;

        /// <summary>
        /// Supplies the orange control button classes when no class string is given.
        /// </summary>
        public OzGPC_Button_RepairAdvanced(OzProductSoftware productInstalled) : this(productInstalled, "OzOrangeControlButton OzControlButton")
        {
        }

        public OzGPC_Button_RepairAdvanced(OzProductSoftware productInstalled, string htmlClass) : base(productInstalled, "Repair", htmlClass)
        {
            _productInstalled = productInstalled;
        }

        /// <summary>
        /// Returns true only when the software is already in the install queue and a store is
        /// found; in that case preparation restarts with that store. Every other case returns
        /// false.
        /// </summary>
        protected override bool LoadProgress()
        {
            if (OzInstallManager.Instance.IsInQueue(Software))
            {
                if(!TryFindStore(out OzStoreClient store))
                {
                    return false;
                }

                PrepareForInstallation(store);
                return true;
            }

            return false;
        }

        protected override void Button_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Disabled before the background job starts so that repeated clicks cannot start a
            // second repair; DisplayInstallationFinished enables it again.
            ButtonEnabled(false);

            OzFeatureBackground.Instance.Run("OzGPC_Button_RepairAdvanced/Button_OnClick", OzJobClass.CPU_Sync, () =>
            {
                OzLogger.Log(
                        OzFeatureInstaller.Instance.LogSource,
                        LogLevel.Debug,
                        "*********************************************************************");

                OzLogger.Log(
                        OzFeatureInstaller.Instance.LogSource,
                        LogLevel.Debug,
                        "* Repair request: " + Software.NamePlusVersion);

                OzLogger.Log(
                        OzFeatureInstaller.Instance.LogSource,
                        LogLevel.Debug,
                        "*********************************************************************");

                // Nothing can be prepared without a store, so the failure display is shown and the
                // job ends.
                if (!TryFindStore(out OzStoreClient store))
                {
                    DisplayInstallationFailed();
                    return;
                }

                PrepareForInstallation(store);
            });
        }

        protected override void UpdateDependencies(OzStoreClient store, ref List<string> dependencies)
        {
            // Fills the caller's list through the install manager's GetAllDependencies, using the
            // given store and this software's exact name-plus-version.
            OzInstallManager.Instance.GetAllDependencies(store, Software.NamePlusVersion, ref dependencies);
        }

        protected override void DisplayInstallationFinished()
        {
            // Removes the red styling before restoring the class the button was created with.
            RemoveClassFromButton("OzRedControlButton OzControlButton");
            AddClassToButton(OriginalButtonClass);
            ButtonEnabled(true);
            HideProgressBar();
        }
    }
}
