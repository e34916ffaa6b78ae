/*
 * Registers Notepad with the platform in three phases. CreateTypes maps the .txt, .htm and .html
 * extensions to the Notepad URL template. CreateFeatures adds nothing. CreateApps sets install
 * options on the shared OzAppNotepad instance and then installs it once.
 */
namespace Ozeki
{
    /// <summary>
    /// Represents the loader of the notepad.
    /// </summary>
    internal class Loader_Notepad : OzLoader
    {
        #region Methods (3)

        // Public Methods (3)

        /// <summary>
        /// Creates the types. This method is called exactly at once. The context is the application context.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void CreateTypes(object context)
        {
            // {File} is a placeholder that is filled for each file. The template equals
            // OzAppNotepad.URL, so the two must change together.
            const string url = "/Notepad/?a=Home&File={File}";
            OzFileExtension_Manager.Instance.Add(new OzFileExtensionEntry(".txt", "Normal txt file", "file_icon.svg", url));
            OzFileExtension_Manager.Instance.Add(new OzFileExtensionEntry(".htm", "Hyper Text Markup Language file", "file_icon.svg", url));
            OzFileExtension_Manager.Instance.Add(new OzFileExtensionEntry(".html", "Hyper Text Markup Language file", "file_icon.svg", url));
        }

        /// <summary>
        /// Creates the features. The ecosystem is running during function calls.
        /// The context is the application context.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void CreateFeatures(object context)
        {
        }

        /// <summary>
        /// Creates the apps. The ecosystem is running during function calls.
        /// The context is the application context.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void CreateApps(object context)
        {
            // The options are set before InstallIfNotInstalled, so they are in place when a
            // first-time install happens. The app is offered in the start menu's Development
            // folder but not on the desktop.
            OzAppNotepad.Instance.CanInstallOnDesktop = false;
            OzAppNotepad.Instance.CanInstallInStartMenu = true;
            OzAppNotepad.Instance.StartmenuSubfolder = "Development";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppNotepad.Instance);
        }

        #endregion Methods
    }
}
