/*
 * Supplies the brand name, product name, app type, contact strings and description for the file
 * manager app by overriding the labeling properties, and hands out one lazily created shared
 * instance.
 */
using System;

namespace Ozeki
{
  public class OzAppLabeling_FileManager : OzAppLabeling
  {
    private static OzAppLabeling_FileManager _instance;

    public override string BrandName => "OZEKI";
    public override string ProductName => "File Manager";
    public override Type AppType => typeof(OzAppFileManager);
    public override string Website => "www.filemanager-vendor.example";
    public override string Email => "info@filemanager-vendor.example";
    public override string ProductDescription => 
      "Ozeki File Manager is a simple file manager in the browser that helps a user manage all the files on their computer. " +
      "File manager allow the user to view, edit, copy, and delete the files on their computer storage devices. " +
      "Settings menu allows you to customize file handling in your File Manager App. " +
      "You may upload a custom icon for a given file extension, or specify a URL to navigate when opening the file.";

    #region Singleton

    private static readonly object _sync = new object();

    public static OzAppLabeling_FileManager Instance
    {
      get
      {
        // The outer check skips the lock once the instance exists. The inner check stops two
        // threads that both passed the outer check from each creating an instance.
        if (_instance == null)
        {
          lock (_sync)
          {
            if (_instance == null)
            {
              _instance = new OzAppLabeling_FileManager();
            }
          }
        }

        return _instance;
      }
    }

    #endregion Singleton

    /// <summary>
    /// Private, so Instance is the only way to obtain an object.
    /// </summary>
    private OzAppLabeling_FileManager()
    {
      
    }
  }
}
