/*
 * Configuration for file-based persistence that maps any item type T to
 * OzPersistenceBtreeAddRemove<T> and keeps all file settings from its base.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// Provides configuration for OzPersistenceBtreeAddRemove
	/// </summary>
	public class OzPersistenceBtreeAddRemoveConfig : OzPersistenceFileConfig
	{
		public OzPersistenceBtreeAddRemoveConfig(Type type) : base(type)
		{
		}

		public OzPersistenceBtreeAddRemoveConfig(string dir, string prefix) : base(dir, prefix)
		{
		}

		public override Type PersistenceType<T>()
		{
			return typeof(OzPersistenceBtreeAddRemove<T>);
		}
	}
}
