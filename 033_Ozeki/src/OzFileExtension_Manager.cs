/*
 * Item manager for file-extension entries, created once on first access to Instance. Construction
 * registers it as the default manager for the entry type, adds a unique-name constraint, makes it
 * persistent, and passes any stored entries that match the built-in defaults to AddProtectedItem.
 * Creating the instance also installs GetIconPath as the icon provider for files. Static helpers
 * look up an entry by extension, ignoring case, to tell whether a file is supported, to build its
 * open URL and to pick its icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
  public class OzFileExtension_Manager : OzItemManager<OzFileExtensionEntry>
  {
    private static readonly object _sync = new object();
    private static OzFileExtension_Manager _instance;
    public static OzFileExtension_Manager Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (_sync)
          {
            if (_instance == null)
            {
              _instance = new OzFileExtension_Manager();
              // The provider is assigned on the same path that creates the instance, so it is
              // installed once, right after the manager exists.
              OzFM_File.FileIconProvider = new OzFileIconProvider(GetIconPath);
            }
          }
        }

        return _instance;
      }
    }

    public override List<OzFileExtensionEntry> CreateDefaultEntries()
    {
      // Returns the shared static list itself, so every call yields the same three entry objects.
      return _defaults;
    }

    private void SetProtectedItems()
    {
      foreach (OzFileExtensionEntry item in Select().Where(x => x is OzFileExtensionEntry).Query())
      {
        // This name comparison is exact and case-sensitive, unlike GetExtensionEntry.
        if (_defaults.FirstOrDefault(x => x.Name == item.Name) != null)
        {
          AddProtectedItem(item);
        }
      }
    }

    /// <summary>
    /// Static field initializers run before the first instance is constructed, so SetProtectedItems
    /// can already read this list.
    /// </summary>
    private static readonly List<OzFileExtensionEntry> _defaults = new List<OzFileExtensionEntry>
    {
      new OzFileExtensionEntry(".snap", "Snap file", "OzAppSnap_desktop.svg", "/Snap/?a=Home&File={File}"),
      new OzFileExtensionEntry(".rbf", "Lego EV3 file", "EV3_Brick_TypeIcon.svg", ""),
      new OzFileExtensionEntry(".rpf", "Lego EV3 file", "EV3_Brick_TypeIcon.svg", "")
    };

    private OzFileExtension_Manager()
    {
      OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzFileExtensionEntry), this, true);
      AddConstraint_UniqueName();
      MakePersistent("AppData", "FileExtensionManager", "FileExtension", "itm_");
      // Runs last, so it sees whatever entries the manager holds once MakePersistent has run.
      SetProtectedItems();
    }

    /// <summary>
    /// Both sides are lowered with ToLowerInvariant, so ".SNAP" matches ".snap". Stored names carry
    /// a leading dot from the entry's Name setter, so the argument must include it to match. The
    /// extension argument must not be null.
    /// </summary>
    public static OzFileExtensionEntry GetExtensionEntry(string extension) => 
      Instance.FirstOrDefault(x => x.Name.ToLowerInvariant() == extension.ToLowerInvariant());

    public static bool SupportedExtension(OzFM_File file) => GetExtensionEntry(file.Extension) != null;

    public static string Url(OzFM_File file)
    {
      OzFileExtensionEntry entry = GetExtensionEntry(file.Extension);
      // With no matching entry the result is an empty string, and FormatFileURL is never called.
      return entry == null ? string.Empty : OzFM_File.FormatFileURL(entry.Url, file.AbsolutePath);
    }

    public static string GetIconPath(OzFM_File file)
    {
       OzFileExtensionEntry fileExtensionEntry = GetExtensionEntry(file.Extension);
       // Unknown extensions fall back to "file_icon.svg".
       return fileExtensionEntry != null ? fileExtensionEntry.Icon : "file_icon.svg";
    }
  }
}
