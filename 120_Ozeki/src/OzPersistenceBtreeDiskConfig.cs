/*
 * Configuration for file-based persistence whose PersistenceType maps any item type T to
 * OzPersistenceBtreeDisk<T>; all other settings come from the base.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// Provides configuration for OzPersistenceBtreeDisk
	/// </summary>
	public class OzPersistenceBtreeDiskConfig : OzPersistenceFileConfig
	{
		public OzPersistenceBtreeDiskConfig(Type type) : base(type)
		{
		}

		public OzPersistenceBtreeDiskConfig(string dir, string prefix) : base(dir, prefix)
		{
		}

		public override Type PersistenceType<T>()
		{
			return typeof(OzPersistenceBtreeDisk<T>);
		}
	}
}
