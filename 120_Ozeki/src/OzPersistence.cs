/*
 * Defines the base persistence layer that item managers talk to. The non-generic part holds a
 * registry from names to config types, a factory that builds a config from that registry, and the
 * rule that turns an item ID into a file path. The generic part carries a config and its owning
 * manager and runs a one-time setup through MakePersistent. It also declares the storage
 * operations, which throw NotImplementedException or return nothing until a subclass overrides
 * them. GetItem goes through TryGetValue, so callers that hold only the non-generic type can still
 * look items up.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Persistence Proxy
	/// </summary>
	[Serializable]
	[DataContract]
	public class OzPersistence : OzItem
	{
		public OzLogSource LogSource;
		/// <summary>
		/// The static constructor fills this with "file" and "bucket". The dictionary uses the
		/// default string comparer, so the lookup in GetPersistenceInstanceByType is
		/// case-sensitive.
		/// </summary>
		public static ConcurrentDictionary<string, Type> PersistenceTypes { get; private set; }

		static OzPersistence()
		{
			PersistenceTypes = new ConcurrentDictionary<string, Type>();

			PersistenceTypes.TryAdd("file", typeof (OzPersistenceFileConfig));
			PersistenceTypes.TryAdd("bucket", typeof (OzPersistenceBucketMemoryConfig));
		}

		/// <summary>
		/// Gets the persistence instance.
		/// </summary>
		/// <param name="persistencetype">The persistencetype.</param>
		/// <param name="dir">The dir.</param>
		/// <param name="prefixes">The prefixes.</param>
		/// <returns></returns>
		public static OzPersistenceConfig GetPersistenceInstanceByType(String persistencetype, string dir, string prefixes)
		{
			Type type = null;
			PersistenceTypes.TryGetValue(persistencetype, out type);

			if (type == null)
			{
				return null;
			}

			// The config type needs a public constructor taking (string, string). If that
			// constructor is missing or throws, the exception is swallowed and the caller gets
			// null, the same result as an unknown type name.
			try
			{
				return (OzPersistenceConfig)Activator.CreateInstance(type, dir, prefixes);
			}
			catch (Exception) { }

			return null;
		}
	
		public static string GetPath(OzManagedItem managed, OzPersistenceConfig Config)
		{
			if (managed == null)
			{
				return null;
			}

			return GetPath(managed.ID, Config);
        }

        public static string GetPath(string itemID, OzPersistenceConfig Config)
		{
			try
			{
				if (Config == null)
				{
					return null;
				}

				if (string.IsNullOrEmpty(itemID))
				{
					return null;
				}

				string path = String.Empty;
				string strippedid = String.Empty;

				// The ID is hashed so that it stays out of the file name when data is encrypted or
				// when Md5FileNames is set.
				if (Config.Encryptor != null || Config.Md5FileNames)
				{
                    strippedid = CyneTraStrings.md5(itemID);
				}
				else
				{
					strippedid = itemID;
				}

				// DirectoryName is joined by plain concatenation with no separator added. For
				// example, DirectoryName "data/", Prefix "Users" and ID "a1" give "data/Users_"
				// followed by ToFileName("a1"), which is then made absolute against the current
				// directory.
				if (string.IsNullOrEmpty(Config.Prefix))
				{
					path = Config.DirectoryName + CyneTraStrings.ToFileName(strippedid);
				}
				else
				{
					path = Config.DirectoryName + Config.Prefix + "_" + CyneTraStrings.ToFileName(strippedid);
				}
					

				return Path.GetFullPath(path);
			}
			catch (Exception e)
			{
                // Any failure, including a path that Path.GetFullPath rejects, is logged and
                // reported as null, the same as a missing config or ID.
                OzLoggerAdvanced.LogException(e, "An error occured ");
				return null;
			}
		}

		public virtual object GetItem(String key)
		{
			return null;
		}
	}

	/// <summary>
	/// Persistence Proxy For Generic Types
	/// </summary>
	[Serializable]
	[DataContract]
	public class OzPersistence<T> : OzPersistence  where T:OzManagedItem, new()
	{
		public OzPersistenceConfig Config;
		protected OzItemManager<T> Manager;

		public OzPersistence()
		{
		}

		public OzPersistence(OzItemManager<T> manager):this()
		{
			Manager = manager;
		}

		private bool IsPersistenceCalled;
		private volatile bool IsPersistenceDone;
		/// <summary>
		/// Double-checked one-time setup. The volatile IsPersistenceDone flag lets later calls
		/// return without locking, and IsPersistenceCalled, set under the lock, stops a second run.
		/// IsPersistenceDone is set in finally, so if DoMakePersistent throws, the exception
		/// reaches the first caller and the setup is never retried.
		/// </summary>
		public void MakePersistent()
		{
			if (IsPersistenceDone)
			{
				return;
			}

			lock (this)
			{
				if (IsPersistenceCalled)
				{
					return;
				}
				
				IsPersistenceCalled = true;

				try
				{
					DoMakePersistent();
				}
				finally
				{
					IsPersistenceDone = true;
				}
			}
		}

		protected virtual void DoMakePersistent()
		{
			
		}

		public virtual bool ContainsKey(string id)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		public virtual OzQuery<T> Select()
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		public virtual int IndexOf(T item)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		/// <summary>
		/// Depends on Select, so it throws unless a subclass overrides Select or Length.
		/// </summary>
		public virtual int Length
		{
			get { return Select().Length; }
		}

		/// <summary>
		/// Try to find OzItem by it's ID
		/// </summary>
		/// <param name="key"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		public virtual bool TryGetValue(string key, out T item)
		{
			item = default(T);
			return false;
		}
		/// <summary>
		/// Try to find OzItem by it's ID
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public sealed override object GetItem(String key)
		{
			// T is a class type, so default(T) is null; both an empty key and a failed TryGetValue
			// give null.
			T item = default(T);
			
			if (string.IsNullOrEmpty(key))
			{
				return item;
			}

			TryGetValue(key, out item);

			return item;
		}

		public virtual bool TryAdd(String id, T item, out string errorMessage)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		public virtual void TryRemove(T item)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		public virtual bool TryUpdate(String key, T item, out string errorMessage)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		/// <summary>
		/// Changes the ID of an already inserted and persisted item.
		/// After this method is called, the item still has the old ID and it is not replaceable in the database!
		/// </summary>
		/// <param name="oldKey"></param>
		/// <param name="newKey"></param>
		/// <returns></returns>
		public virtual bool UpdateID(String oldKey, String newKey, out string errorMessage)
		{
			throw new NotImplementedException("This method is not supported by this persistence type!");
		}

		public virtual void SetSecurityKey(String password)
		{

		}

		public event EventHandler OnLoadStarted;
		public event EventHandler OnLoadCompleted;

		protected void CallOnLoadStarted()
		{
			OnLoadStarted.Raise(this, EventArgs.Empty);
		}

		protected void CallOnLoadCompleted()
		{
			OnLoadCompleted.Raise(this, EventArgs.Empty);
		}
	}
}
