/*
 * Singleton item manager for marker icons that persists them and seeds a built-in set. When
 * default entries are requested it first writes each listed embedded image into a default icon
 * folder under the data directory, skipping files already there, then creates one icon for each of
 * those images whose file exists. At construction it registers itself as the default manager for
 * the icon type, enforces unique names, sets up persistence and marks stored icons named like a
 * built-in entry as protected.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using Ozeki;

namespace Ozeki
{
    public class OzLocationMarkerIcon_Manager : OzItemManager<OzLocationMarkerIcon>
    {
        private static OzLocationMarkerIcon_Manager _instance;
        /// <summary>
        /// Maps each built-in icon name to the file name used both for the embedded resource lookup
        /// and for the file in the default folder.
        /// </summary>
        private static readonly IDictionary<string, string> _defaults = 
            new Dictionary<string, string>()
            {
                { "Airplane", "googleMap_Airplane.png" },
                { "Boat",   "googleMap_Boat.png"    },
                { "Car",    "googleMap_Car.png"     },
                { "Cycle",  "googleMap_Cycle.png"   },
                { "Drone",  "googleMap_Drone.png" },
                { "Motorbike",  "googleMap_MotorBike.png" },
                { "Pedestrian_Female",  "googleMap_Pedestrian_Female.png" },
                { "Pedestrian_Male",  "googleMap_Pedestrian_Male.png" },
                { "Rocket", "googleMap_Rocket.png" },
                { "Satellite", "googleMap_Satellite.png" },
                { "Smartphone", "googleMap_Smartphone.png" },
                { "Train", "googleMap_Train.png" },
                { "Truck", "googleMap_Truck.png" },
            };

        private static readonly object _sync = new object();

        /// <summary>
        /// Recomputed on each access from the data directory.
        /// </summary>
        private string defaultFolder
        {
            get
            {
                return Path.Combine(ZenbeNex.DataDir, "Communication", "ConnectionDetails", "GoogleMaps", "MarkerIcon", "DefaultIcons");
            }
        }

        public override List<OzLocationMarkerIcon> CreateDefaultEntries()
        {
            // Icons whose files could not be unpacked are left out of the list.
            UnpackEmbeddedResources();
            List<OzLocationMarkerIcon> list = new List<OzLocationMarkerIcon>();

            foreach (KeyValuePair<string, string> resource in _defaults)
                AddIconToList(list, resource);

            return list;
        }

        private void SetProtectedIcons()
        {
            var items = Select();

            // The lambda built here is the type test x is OzLocationMarkerIcon, used as the query
            // filter.
            ParameterExpression paramX = Expression.Parameter(typeof(OzLocationMarkerIcon), "x");
            Expression exprType = Expression.TypeIs(paramX, typeof(OzLocationMarkerIcon));
            Expression<Func<OzLocationMarkerIcon, bool>> condition = Expression.Lambda<Func<OzLocationMarkerIcon, bool>>(exprType, paramX);
            OzQuery<OzLocationMarkerIcon> query = items.Where(condition);

            // Only items named like a built-in key and not yet in the protected set are protected,
            // so a repeated pass adds no duplicates.
            foreach (OzLocationMarkerIcon item in query.Query())
                if (_defaults.ContainsKey(item.Name))
                    if (!ConstraintProtectedItems.ProtectedItems.ContainsKey(item.ID))
                        ProtectedSet(item);
        }

        private void AddIconToList(List<OzLocationMarkerIcon> list, KeyValuePair<string, string> resource)
        {
            string path = Path.Combine(defaultFolder, resource.Value);
            if (!File.Exists(path))
                return;

            list.Add(new OzLocationMarkerIcon(resource.Key, path));
        }

        private void UnpackEmbeddedResources()
        {
            ZenbeNex.CreateDirIfNe(defaultFolder);

            foreach (var resourceName in _defaults.Values)
            {
                try
                {
                    var writePath = Path.Combine(defaultFolder, resourceName);

                    if (File.Exists(writePath))
                        continue;

                    // A resource that cannot be found is skipped silently; any other exception is
                    // logged and the loop continues with the next file.
                    if (!OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream(resourceName, out Stream stream, false))
                        continue;

                    WriteStream(stream, writePath);
                }
                catch (Exception exc)
                {
                    OzLoggerAdvanced.LogException(exc, "An error occured ");
                }
            }
        }

        private void WriteStream(Stream stream, string path)
        {
            // The buffer is sized from the stream's Length, and FileMode.Create replaces any file
            // already at the path.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            using (FileStream fileStream = new FileStream(path, FileMode.Create))
                fileStream.Write(bytes, 0, bytes.Length);                                                       
        }

        public static OzLocationMarkerIcon_Manager Instance
        {
            get
            {
                // Double-checked locking creates a single instance even when several threads ask
                // at once.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzLocationMarkerIcon_Manager();
                    }
                }

                return _instance;
            }
        }

        private OzLocationMarkerIcon_Manager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzLocationMarkerIcon), this, true);

            AddConstraint_UniqueName();

            MakePersistent("Communication", "ConnectionDetails", "GoogleMaps", "MarkerIcon", "MarkerIcon_");

            SetProtectedIcons();
        }
    }
}
