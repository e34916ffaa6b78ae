using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// Keeps the one instance of each IOzSingleInstance type, so every loader of such an item ends
    /// up sharing the same object.
    /// </summary>
    public static class OzSingleInstance
    {
        private static readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

        public static bool InstanceExists(object item)
        {
            return item != null && _instances.ContainsKey(item.GetType());
        }

        public static void SetInstance(object item)
        {
            if (item != null)
            {
                _instances[item.GetType()] = item;
            }
        }

        public static object FindInstance(object item)
        {
            object found;
            if (item == null || !_instances.TryGetValue(item.GetType(), out found))
            {
                return null;
            }
            return found;
        }
    }
}
