/*
 * An uploaded or built-in image that can serve as a marker icon. Setting a non-empty AbsolutePath
 * also derives RelativePath, the URL-style path of the file under the data directory, which the
 * list shows as an image link. Disposing the icon deletes its image file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Location marker icon", ShortName = "Marker icon")]
  [OzA_Icon("Landscape_TypeIcon.svg")]
  [OzA_FormHeader(DescriptionLabel = "Upload an image to use as a custom marker icon on your Google Map.")]
  [DataContract(Name = "OzLocationMarkerIcon", Namespace = "Ozeki")]
  public class OzLocationMarkerIcon : OzManagedItemWithName
  {
    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_ComboOption]
    [OzA_Form("Name", TabPage = "General", GroupBox = "Identification", Description = "Please provide a unique name for your icon.")]
    [OzA_List("Name")]
    [OzA_Order(Direction = OzOrderDirection.Ascending)]
    public override string Name
    {
      get => base.Name;
      set => base.Name = value;
    }

    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("Icon",
      Type = typeof(OzGPC_PictureFileUpload),
      LabelPosition = OzA.LabelPosition.Above,
      TabPage = "General",
      GroupBox = "Image",
      Description = "Please upload an image file to use as a custom marker.")]
    public string AbsolutePath
    {
      get => _absolutePath;
      set
      {
        _absolutePath = value;
        // A null or empty path skips the relative-path step, so RelativePath keeps any earlier
        // value.
        if (string.IsNullOrEmpty(value)) return;
        SetRelativePath();
      }
    }

    [DataMember]
    [OzA_List("Image", Type = typeof(OzGPC_ImageDownloadLink))]
    public string RelativePath { get; set; }

    private string _absolutePath;

    private void SetRelativePath()
    {
      try
      {
        var path = new Uri(_absolutePath);
        var dir = new Uri($"{ZenbeNex.DataDir}{Path.DirectorySeparatorChar}");
        RelativePath = "/" + dir.MakeRelativeUri(path);
      }
      catch (Exception e)
      {
        // A path that Uri cannot parse, such as a relative one, is logged by file name, and
        // RelativePath is left unchanged.
        OzLoggerAdvanced.LogException(M.LogSource, e, $"Invalid format: {Path.GetFileName(_absolutePath)}");
      }
    }

    public OzLocationMarkerIcon() { }

    /// <summary>
    /// Passing a null path means no relative path is computed.
    /// </summary>
    public OzLocationMarkerIcon(string name) : this(name, null)
    { }

    public OzLocationMarkerIcon(string name, string fullPath)
    {
      Name = name;
      AbsolutePath = fullPath;
    }

    protected override void SafeDispose()
    {
      // The image file on disk is removed together with the item.
      if (!string.IsNullOrEmpty(AbsolutePath))
        ZenbeNex.DeleteFile(AbsolutePath);
    }
  }
}
