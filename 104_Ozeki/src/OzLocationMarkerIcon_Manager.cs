/*
 * Singleton manager for marker icons that makes sure the built-in icons exist. When default
 * entries are requested, embedded PNGs are written into a DefaultIcons folder under the data
 * directory, and an icon item is created for each file that now exists. During construction, the
 * manager registers itself as the default manager for its type, requires unique names, sets up
 * persistence, and then protects every stored icon whose name matches a built-in one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
  public class OzLocationMarkerIcon_Manager : OzItemManager<OzLocationMarkerIcon>
  {
    /// <summary>
    /// Maps each built-in icon name to its embedded resource file name. The keys are also used to
    /// recognize which stored icons to protect.
    /// </summary>
    private static readonly IDictionary<string, string> _defaults = new Dictionary<string, string>()
    {
      { "Airplane", "googleMap_Airplane.png" },
      { "Boat", "googleMap_Boat.png" },
      { "Car", "googleMap_Car.png" },
      { "Cycle", "googleMap_Cycle.png" },
      { "Drone", "googleMap_Drone.png" },
      { "Motorbike", "googleMap_MotorBike.png" },
      { "Pedestrian_Female", "googleMap_Pedestrian_Female.png" },
      { "Pedestrian_Male", "googleMap_Pedestrian_Male.png" },
      { "Rocket", "googleMap_Rocket.png" },
      { "Satellite", "googleMap_Satellite.png" },
      { "Smartphone", "googleMap_Smartphone.png" },
      { "Train", "googleMap_Train.png" },
      { "Truck", "googleMap_Truck.png" },
    };

    private static OzLocationMarkerIcon_Manager _instance;

    private string defaultFolder => Path.Combine(
      ZenbeNex.DataDir,
      "Communication",
      "ConnectionDetails",
      "GoogleMaps",
      "MarkerIcon",
      "DefaultIcons");

    public override List<OzLocationMarkerIcon> CreateDefaultEntries()
    {
      // Unpacking comes first because AddIconToList skips any file that is not on disk.
      UnpackEmbeddedResources();
      var list = new List<OzLocationMarkerIcon>();
      foreach (var resource in _defaults)
      {
        AddIconToList(list, resource);
      }
      return list;
    }

    private void SetProtectedIcons()
    {
      var query = Select();
      var custom = query.Where(x => x is OzLocationMarkerIcon).Query();
      
      foreach (var marker in custom)
      {
        // Matching is by name only, so a stored icon named like a built-in one is protected as
        // well. Items that are already protected are skipped to avoid adding them twice.
        if (!_defaults.ContainsKey(marker.Name) ||
            ConstraintProtectedItems.ProtectedItems.ContainsKey(marker.ID)) continue;
        AddProtectedItem(marker);
      }
    }

    private void AddIconToList(List<OzLocationMarkerIcon> list, KeyValuePair<string, string> resource)
    {
      var pngLocation = Path.Combine(defaultFolder, resource.Value);
      if (!File.Exists(pngLocation)) return;
      list.Add(new OzLocationMarkerIcon(resource.Key, pngLocation));
    }

    private void UnpackEmbeddedResources()
    {
      ZenbeNex.CreateDirIfNe(defaultFolder);
      foreach (var resource in _defaults.Values)
      {
        try
        {
          var path = Path.Combine(defaultFolder, resource);
          // Existing files are not overwritten, and resources missing from the assembly are
          // skipped. Each resource has its own try block, so one failure does not stop the others.
          if (File.Exists(path)) continue;
          if (!OzEmbeddedResourceManager.Instance
                .TryGetResourceFromAssembly_ByName_AsStream(resource, out var stream, false)) continue;
          WriteStream(stream, path);
        }
        catch (Exception e)
        {
          OzLoggerAdvanced.LogException(e, "An error occured ");
        }
      }
    }

    private void WriteStream(Stream stream, string path)
    {
      // The whole stream is read into memory using its Length, and ReadExactly throws if fewer
      // bytes arrive. FileMode.Create truncates any existing file.
      var bytes = new byte[stream.Length];
      stream.ReadExactly(bytes, 0, bytes.Length);

      using var file = new FileStream(path, FileMode.Create);
      file.Write(bytes, 0, bytes.Length);
    }

    private static readonly object _sync = new object();

    public static OzLocationMarkerIcon_Manager Instance
    {
      get
      {
        if (_instance != null) return _instance;
        lock (_sync)
        {
          // This is checked again inside the lock so that two threads racing here still create
          // only one manager.
          if (_instance == null) _instance = new OzLocationMarkerIcon_Manager();
        }

        return _instance;
      }
    }

    private OzLocationMarkerIcon_Manager()
    {
      OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzLocationMarkerIcon), this, true);
      AddConstraint_UniqueName();

      MakePersistent(
        "Communication",
        "ConnectionDetails",
        "GoogleMaps",
        "MarkerIcon",
        "MarkerIcon_");
      // This runs after the persistence setup, so it works on the items the manager holds at that
      // point.
      SetProtectedIcons();
    }
  }
}
