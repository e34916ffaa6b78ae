/*
 * Keeps one item manager per item type in a shared dictionary. The manager is created on first
 * request, either through the generic Instance property or through the non-generic Get(Type),
 * which builds the closed generic type by reflection. Both paths check and add under one shared
 * lock, so each type gets at most one manager in the dictionary. A new manager registers itself as
 * the default manager for its type and sets up persistence under the application data directory.
 * The weak variant instead installs a weak persistence when it is constructed.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	/// <summary>
	/// Use this instead of OzItemManager when you don't need a replaceable Instance
	/// </summary>
	public class OzItemManagerWithInstance<T>: OzItemManager<T> where T:OzManagedItem, new()
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so the lock object is taken
		/// from the non-generic class; this makes every T share the same lock as Get.
		/// </summary>
		private static readonly object _sync = OzItemManagerWithInstance.Sync;

        public static OzItemManagerWithInstance<T> Instance {
            get {
                lock(_sync) {
                    Type t = typeof(T);
                    if (OzItemManagerWithInstance.InstanceByType.ContainsKey(t)) {
                        return OzItemManagerWithInstance<T>.convertToGeneric(OzItemManagerWithInstance.InstanceByType[t]);
                    }
                    // The constructor runs while the lock is held, so its default-manager
                    // registration and persistence setup finish before any other thread can see
                    // the instance.
                    OzItemManagerWithInstance<T> inst = new OzItemManagerWithInstance<T>();
                    OzItemManagerWithInstance.InstanceByType.Add(t, inst);
                    return inst;
                }
            }
        }
        private static OzItemManagerWithInstance<T> convertToGeneric(OzItemManager i) {
            return (OzItemManagerWithInstance<T>)(Object)i;
        }

        public OzItemManagerWithInstance()
		{
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(T), this, true);
            string cNiceTypeName = OzA_NiceTypeName.GetName(typeof(T));
            string cTypeNameFileName = CyneTraStrings.ToFileName(typeof(T).FullName);

            this.MakePersistent(new string[] { AppDataDir, "Base", "ItemManagerWithInstance", cNiceTypeName, cTypeNameFileName + "_" });
        }
    }


	public static class OzItemManagerWithInstance
	{
		/// <summary>
		/// Maps item type to its shared manager; this class and the Instance getter use it under
		/// the same lock.
		/// </summary>
		public static Dictionary<Type, OzItemManager> InstanceByType = new Dictionary<Type, OzItemManager>();

		internal static readonly object Sync = new object();

		/// <summary>
		/// Unlike Get(Type), this never creates a manager: the dictionary indexer throws
		/// KeyNotFoundException if neither Instance nor Get(Type) has run for T yet.
		/// </summary>
		public static OzItemManagerWithInstance<T> Get<T>() where T: OzManagedItem, new()
		{
            lock(Sync) {
                return (OzItemManagerWithInstance<T>)(Object)InstanceByType[typeof(T)];
            }
		}

		public static OzItemManager Get(Type t)
		{
			lock(Sync) {
			if (InstanceByType.ContainsKey(t)) {
                return InstanceByType[t];
            }
            object inst = Activator.CreateInstance(typeof(OzItemManagerWithInstance<>).MakeGenericType(t));
            InstanceByType.Add(t, (OzItemManager)inst);
            return (OzItemManager)inst;
			}
        }
	}

	// Weak version
	public class OzItemManagerWeak<T> : OzItemManager<T> where T : OzManagedItem, new()
	{
		public OzItemManagerWeak()
		{
			SetPersistance(new OzPersistenceWeak<T>(this));
		}
	}
}
