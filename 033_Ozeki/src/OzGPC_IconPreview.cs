/*
 * Container holding a 30 by 30 pixel image for an icon file. It turns the file's absolute path
 * into a site-relative URL under ZenbeNex.DataDir.
 */
using System;
using System.IO;

namespace Ozeki
{
  public class OzGPC_IconPreview : OzGPC_Container
  {
    public OzGPC_Image Image;
    
    public OzGPC_IconPreview(string absolutePath) 
    {
      SetIconSrc(absolutePath);
      SetIconStyle(30,30);
      Content = Image;
    }

    /// <summary>
    /// Makes the path relative to the data directory, whose URI ends in a separator. For example,
    /// with data directory D, "D/icons/a.svg" becomes "/icons/a.svg". If a Uri constructor throws,
    /// as it does for a relative path like "a.svg", the path is returned prefixed with "/".
    /// </summary>
    private string SetRelativePath(String absolutePath)
    {
      var fileName = Path.GetFileName(absolutePath);
      try
      {
        var fm = new Uri(absolutePath);
        var dirUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
        return "/" + dirUri.MakeRelativeUri(fm);
      }
      catch (Exception)
      {
        return "/" + absolutePath;
      }
    }
    void SetIconSrc(string absolutePath)
    {
      Image = new OzGPC_Image(SetRelativePath(absolutePath));
    }

    void SetIconStyle(int width, int height)
    {
      //Define icon style
      Image.CSS.Box.Height = "30px";
      Image.CSS.Box.Width = "30px";
      Image.CSSUpdate();
    }
  }
}
