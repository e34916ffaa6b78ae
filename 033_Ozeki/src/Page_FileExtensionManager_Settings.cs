/*
 * Settings page that shows the file-extension manager's admin view in a full-width list. Reading
 * Instance creates the manager on first use.
 */
namespace Ozeki
{
  #region Page_FileExtensionManager_Settings

  // View template rendering the "FileExtensionManager" object into HTML.
  internal class Page_FileExtensionManager_Settings : OzGPC_List
  {
    #region Constructors
    public Page_FileExtensionManager_Settings()
    {
      CSS.Box.Width = "100%";
      CSSUpdate();
      Add(OzFileExtension_Manager.Instance.Admin());

    }

    #endregion Constructors
  }

  #endregion Page_FileExtensionManager_Settings

}
