using System;
using System.IO;

namespace Ozeki
{
	/// <summary>
	/// Provides configuration for OzPersistence
	/// </summary>
	public class OzPersistenceConfig
	{
		public IOzSymmetricEncryptor Encryptor { get; private set; }

		public bool LoadInBackground;
		public bool Zip;

		public string DirectoryName;
		public string Prefix;
		/// <summary>
		/// If defined the data's date will be checked and the expired data dropped.
		/// </summary>
		public int ExpireDays;

		public bool Md5FileNames;

		public virtual void SecurityKey(String password)
		{
			// Every call replaces the encryptor with a new 16 sized AES encryptor keyed by the
			// password.
			Encryptor = new OzAES(16);
			Encryptor.SetSecurityKey(password);
		}

		public bool IsSecured()
		{
			return Encryptor != null;
		}

		/// <summary>
		/// Returns null here; subclasses name the persistence class to create for T.
		/// </summary>
		public virtual Type PersistenceType<T>()
			where T : OzManagedItem, new()
		{
			return null;
		}

		public OzPersistenceConfig(Type type)
		{
			// With only a type, the prefix is its readable file name and the folder sits under the
			// shared data folder.
			Prefix = OzEntityDescription.Create(type).NiceTypeNameFileName;
			DirectoryName = Path.Combine(ZenbeNex.DataDir, Prefix);
		}

		public OzPersistenceConfig(string dir, string prefix)
		{
			DirectoryName = dir;
			Prefix = prefix;
		}

		/// <summary>
		/// Shows the folder, so logs name where the items are kept.
		/// </summary>
		public override string ToString()
		{
			return DirectoryName;
		}
	}
}
