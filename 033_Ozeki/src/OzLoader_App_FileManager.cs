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
      FenreRaFileManager.Instance.CanInstallOnDesktop = false;
      FenreRaFileManager.Instance.StartmenuSubfolder = "Administrative Tools";
      FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaFileManager.Instance); // in Windows, File manager app is automatically installed
    }
  }
}
