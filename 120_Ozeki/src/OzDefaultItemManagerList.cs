/*
 * Keeps one process-wide map from item type to the item manager used for that type by default.
 * SetDefaultItemManager registers the manager with OzItemManagerManager.Instance. It then maps the
 * given type, and every type derived from it in all loaded assemblies, to that manager. Lookups
 * return null for an unmapped type, so callers such as the global combo boxes and the name maker
 * must cope with a missing manager.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ozeki
{
    public static class OzDefaultItemManagerList
    {
        /// <summary>
        /// Holds derived types as keys as well as the base type, so a lookup by a subclass needs no
        /// walk up the hierarchy.
        /// </summary>
        private static ConcurrentDictionary<Type, OzItemManager> _defaultItemManager =
            new ConcurrentDictionary<Type, OzItemManager>();

        public static OzItemManager GetDefaultItemManager(Type T)
        {
            // An unmapped type gives null instead of the KeyNotFoundException the indexer would
            // throw.
            if (!_defaultItemManager.ContainsKey(T))
            {
                return null;
            }

            return _defaultItemManager[T];
        }

        public static OzItemManager<T> GetDefaultItemManager<T>() where T : OzManagedItem, new()
        {
            // The as cast yields null both when nothing is mapped and when the stored manager is
            // not an OzItemManager<T>.
            return GetDefaultItemManager(typeof(T)) as OzItemManager<T>;
        }

        public static void SetDefaultItemManager(
            Type T,
            OzItemManager itemManager,
            bool overwrite = true)
        {
            // Registration happens even when overwrite is false and every type already has a
            // manager.
            OzItemManagerManager.Instance.Register(itemManager);
            List<Type> derivedTypes =
                OzReflection.FindDerivedTypesInAllAssemblies(T)
                    .ToList(); //search whole DOMAIN
            // The base type is added after its derived types so that it is mapped too.
            derivedTypes.Add(T);
            foreach (Type type in derivedTypes)
            {
                // Example: after setting A for Base, setting B for Base with overwrite false keeps
                // A for Base and its known subclasses, and only subclasses not yet mapped get B.
                if (!_defaultItemManager.ContainsKey(type))
                {
                    _defaultItemManager.TryAdd(type, itemManager);
                }
                else if (overwrite)
                {
                    _defaultItemManager[type] = itemManager;
                }
            }
        }
    }
}
