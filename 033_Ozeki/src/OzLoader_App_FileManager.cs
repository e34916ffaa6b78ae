/*
 * Registers the File Manager app while loading. No types or features are added, and CreateApps
 * sets the app's desktop and start-menu options before installing it if it is not installed yet.
 */
namespace Ozeki
{
  /// <summary>
  /// Loader of the File Manager app type.
  /// </summary>
  public class OzLoader_App_FileManager : OzLoader
  {
    public override void CreateTypes(object context)
    {
    }


    public override void CreateFeatures(object context)
    {
    }


    public override void CreateApps(object context)
    {
      OzAppFileManager.Instance.CanInstallOnDesktop = false;
      OzAppFileManager.Instance.StartmenuSubfolder = "Administrative Tools";
      OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppFileManager.Instance); // in Windows, File manager app is automatically installed
    }
  }
}
