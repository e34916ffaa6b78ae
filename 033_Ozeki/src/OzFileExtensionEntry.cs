/*
 * Describes one file extension: its name, icon file, description and an open URL. Data-contract
 * attributes let the entry be persisted, and list and form attributes lay it out in the admin
 * views. The Name setter normalizes every assigned extension to start with a dot, so lookups
 * elsewhere compare against dotted names.
 */
using System;

namespace Ozeki
{
  [OzA_NiceTypeName("File Extension")]
  [OzA_Icon("Floppy_TypeIcon.svg")]
  [OzA_FormHeader(DescriptionLabel = "Please specify the type and an icon of the new extension")]
  [OzA_Description("Manage file extensions")]
  [System.Runtime.Serialization.DataContract(Name = "OzFileExtensionEntry", Namespace = "Ozeki")]
  public class OzFileExtensionEntry : OzManagedItemWithName, IOzTabpageProvider, IOzConfigProvider
  {
    [System.Runtime.Serialization.DataMemberAttribute]
    [OzA_List("Extension", Width = "200px")]
    [OzA_Form("Extension", GroupBox = "Identification", TabPage = "General", Label = "Extension", Description = "Please provide a file extension.")]
    public override string Name
    {
        get => base.Name;
        set
        {
            // Value must not be null, because StartsWith is called on it. For example, "txt" is
            // stored as ".txt", ".txt" is kept as given, and "..txt" is also kept unchanged.
            if (value.StartsWith("."))
            {
                base.Name = value;
            }
            else
            {
                base.Name = "." + value;
            }
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute]
    [OzA_List("Icon", Width = "50px", Type = typeof(OzGPC_IconPreview))]
    [OzA_Form("Icon", Type = typeof(OzGPC_PictureFileUpload), 
      GroupBox = "Identification", TabPage = "General",
      Label = "File icon", LabelPosition = OzA.LabelPosition.Below,
      Description = "Please upload an icon for your file extension.")]
    public string Icon { get; set; }

    [System.Runtime.Serialization.DataMemberAttribute]
    [OzA_List("Description", Width = "500px")]
    [OzA_Form("Description", GroupBox = "Identification", TabPage = "General", Label = "Description", Description = "Please provide an description for this file extension.")]
    public string Description { get; set; }

    /// <summary>
    /// The default .snap entry shows the template form "/Snap/?a=Home&amp;File={File}".
    /// OzFM_File.FormatFileURL later receives this text together with the file's absolute path.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute]
    [OzA_List("Url")]
    [OzA_Form("Url",
      Label = "Url",
      Type = typeof(OzGPC_TextArea),
      GroupBox = "Identification", 
      TabPage = "General",
      LabelPosition = OzA.LabelPosition.Below,
      Description = "Please provide an URL for this file extension. " +
                    "This URL will be triggered when opening a file with the provided extension.")]
    public string Url { get; set; }
  
    /// <summary>
    /// Leaves Icon, Description and Url unset.
    /// </summary>
    public OzFileExtensionEntry()
    {
    }
    
    /// <summary>
    /// Goes through the Name setter, so an extension passed without a dot still gets one.
    /// </summary>
    public OzFileExtensionEntry(string extension, string description, string icon, string url)
    {
      this.Name = extension;
      this.Description = description;
      this.Icon = icon;
      this.Url = url;
    }
  }
}
