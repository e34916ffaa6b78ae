/*
 * An install queue entry that wraps one product software package and exposes its icon, title,
 * version, action count and dependency status as read-only list columns. Only Software and
 * CreateDate are data members, and CreateDate is stamped at construction. The column properties
 * read Software directly, while ToString alone checks it for null and otherwise gives
 * NamePlusVersion for logs.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Software to install", ShortName = "Software", Plural = "Softwares")]
  [OzA_Icon("Cloud_TypeIcon.svg")]
  [OzA_Description("The install queue contains a list of software packages waiting to be installed.")]
  [DataContract(Name = "OzInstallQueueItem", Namespace = "Ozeki")]
  [OzA_FormHeader(DescriptionLabel = "The store contains applications you may setup on your system.", DescriptionTitle = "Store")]
  [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden)] 
  public class OzInstallQueueItem : OzManagedItem
  {
    [DataMember]
    public OzProductSoftware Software;

    public OzInstallQueueItem()
    {
      CreateDate = OzDateTime.Now;
    }

    public OzInstallQueueItem(OzProductSoftware software)
    {
      this.Software = software;
      CreateDate = OzDateTime.Now;
    }

    [OzA_List("Icon", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:32px; height:32px" }, Order = 0)]
    public string Icon
    {
      get
      {
        return Software.ProductHeader.Icon;
      }
    }

    [OzA_List("Title", Order = 1)]
    [OzA_Order(Direction = OzOrderDirection.Ascending)]
    public string Title
    {
      get
      {
        return Software.Title;
      }
    }

    [OzA_List("Version", Order = 2)]
    public string Version
    {
      get
      {
        return Software.Version;
      }
    }

    [OzA_List("Actions", Order = 4)]
    public virtual int InstallActionCount
    {
      get
      {
        return Software.InstallActions.Count;
      }
    }

    [OzA_List("Dependencies", Type = typeof(OzGPC_LabelShortened_Expand), InitParameters = new object[] { 16 }, Order = 6)]
    public string Dependencies
    {
      get
      {
        string[] dependencies = Software.DependenciesOnPlatform;
        // Returns an empty string when the package lists no platform dependencies or the array is
        // null, so the cell stays blank.
        if (dependencies == null || dependencies.Length == 0)
        {
          return "";
        }

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        // The count is padded to three characters; for example, 5 dependencies give "  5
        // dependencies<BR>".
        stringBuilder.Append(dependencies.Length.ToString().PadLeft(3, ' ') + " dependencies<BR>");
        foreach (var dependency in dependencies)
        {
          // A dependency counts as satisfied and is shown in black when it or a newer version is
          // installed; otherwise it is shown in red.
          if (Ozeki.OzInstalledManager.Instance.IsInstalled(dependency)
            || Ozeki.OzInstalledManager.Instance.IsNewerVersionInstalled(dependency))
          {
            stringBuilder.Append("<font color='black'>");
          }
          else
          {
            stringBuilder.Append("<font color='red'>");
          }
          stringBuilder.Append(dependency);
          stringBuilder.Append("<font><br>");
        }
        return stringBuilder.ToString();
      }
    }

    [DataMember]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// Make this item or derived class readable for log file or for debug.
    /// </summary>
    public override string ToString()
    {
      // Falls back to the base text when no package is attached.
      if (Software == null)
      {
        return base.ToString();
      }

      return Software.NamePlusVersion;
    }
  }
}
