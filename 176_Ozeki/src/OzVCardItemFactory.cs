/*
 * Creates vCard items by reflection and stamps each with a version; the type-only and generic
 * overloads pass the shared Version and end in Create(Type, version).
 */
using System;

namespace Ozeki
{
	public class OzVCardItemFactory
	{
		private static OzVCardItemFactory _instance;
		public static OzVCardItemFactory Instance { get { return _instance ?? (_instance = new OzVCardItemFactory()); } }

		private OzVCardItemFactory()
		{
		}

		public OzVCardItem.VCardVersion Version { get; set; }

		public OzVCardItem Create(Type type, OzVCardItem.VCardVersion version)
		{
			try
			{
				// A type that is not an OzVCardItem yields null here, so the next line throws, and
				// the catch logs it and returns null.
				var item = Activator.CreateInstance(type) as OzVCardItem;
				item.Version = version;
				return item;
			}
			catch (Exception e)
			{
				OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Cannot create VCard item. Type: " + type.Name, " Reason: " + e.Message, true, false);
				return null;
			}
		}

		public OzVCardItem Create(Type type)
		{
			return Create(type, Version);
		}

		public T Create<T>() where T : OzVCardItem
		{
			return Create<T>(Version);
		}

		public T Create<T>(OzVCardItem.VCardVersion version) where T : OzVCardItem
		{
			// A null from the non-generic call stays null.
			return Create(typeof(T), version) as T;
		}
	}
}
