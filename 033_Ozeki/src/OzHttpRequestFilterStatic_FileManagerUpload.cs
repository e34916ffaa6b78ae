/*
 * Stores File Manager uploads sent under /file_manager_upload/ in the folder named by each
 * upload's PlaceToUpload. If that path is not rooted, the base filter handles the upload instead.
 * One shared instance is created lazily through Instance.
 */
namespace Ozeki
{
  using System;
  using System.Linq;
  using System.IO;

  /// <summary>
  /// Upload filter for the File Manager
  /// </summary>
  public class OzHttpRequestFilterStatic_FileManagerUpload : OzHttpRequestFilterFileUpload
  {
    public const string
      FileManagerUploadPrefix = "/file_manager_upload/";

    /// <summary>
    /// Single instance of the class (lazy singleton).
    /// Do not use the constructor, use this property instead.
    /// </summary>
    public static OzHttpRequestFilterStatic_FileManagerUpload Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (sync)
          {
            // Checked again under the lock, so two threads that both saw null still create only
            // one instance.
            if (_instance == null)
            {
              _instance = new OzHttpRequestFilterStatic_FileManagerUpload();
            }
          }
        }
        return _instance;
      }
    }
    private static OzHttpRequestFilterStatic_FileManagerUpload _instance;

    /// <summary>
    /// Name of the filter
    /// </summary>
    public override string Name
    {
      get
      {
        return "File Manager upload";
      }
    }

    protected override string GetUploadPrefix()
    {
      return FileManagerUploadPrefix;
    }

    protected override FileStream CreateFileStream(string fileName, OzGPC_FileUploadBase fileUpload)
    {
      var p = fileUpload.PlaceToUpload;
      
      // Example: "a::b" splits into two parts, so the upload goes to ZenbeNex.TempDir, while
      // "a::b::c" or a plain path is kept.
      if (p.Split(_separator, StringSplitOptions.RemoveEmptyEntries).Length == 2)
      {
        p = ZenbeNex.TempDir;
      }

      if (!CyneTraWindows.IsRunningOnUnixLikeSystem())
      {
        p = p.Replace("/", "\\");
      }
      
      if (!Path.IsPathRooted(p))
      {
        return base.CreateFileStream(fileName, fileUpload);
      }

      // A path naming an existing file is reduced to its folder, so the upload lands beside that
      // file.
      if (File.Exists(p))
      {
        p = Path.GetDirectoryName(p);
      }

      ZenbeNex.CreateDirIfNe(p);
      // The stream opens in Append mode at the name returned by UniqueFileNameFirstPossible for
      // the combined folder and file name.
      return new FileStream(OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(Path.Combine(p, Path.GetFileName(fileName))), FileMode.Append);

    }

    static readonly string[] _separator = new string[] { "::" };
    static readonly object sync = new object();
  }
}
