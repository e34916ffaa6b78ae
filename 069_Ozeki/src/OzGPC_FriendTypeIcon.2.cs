/*
 * Picks the chat icon for a friend by its TypeName. The lookup tries a static cache of type name
 * to icon name first, then the OzA_Icon attribute of the type found by reflection, and finally
 * OzUser's icon. That fallback is also cached under the friend's type name, so later friends of
 * that type hit the cache. All instances share the cache, and access to it locks the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki
{
	public class OzGPC_FriendTypeIcon : OzGPC_List
	{
		public OzGPC_ChatFriendIcon Icon;

		private static Dictionary<string, string> _typeIcons;

		public OzGPC_FriendTypeIcon(OzFriend friend)
		{
			Icon = determineTypeIcon(friend);
			Add(Icon);
		}

		private OzGPC_ChatFriendIcon determineTypeIcon(OzFriend friend)
		{
			if (getTypeIcon_fromCache(friend.TypeName, out var icon))
			{
				return icon;
			}

			if (getTypeIcon(friend.TypeName, out var icon2))
			{
				return icon2;
			}

			getDefaultIcon(friend.TypeName, out var icon3);
			return icon3;
		}

		private bool getTypeIcon(string typeName, out OzGPC_ChatFriendIcon icon)
		{
			if (getTypeIconName(typeName, out var iconName))
			{
				icon = new OzGPC_ChatFriendIcon(iconName);
				return true;
			}

			icon = null;
			return false;
		}

		/// <summary>
		/// A missing type or attribute returns false without caching anything; getDefaultIcon then
		/// caches that type name with OzUser's icon.
		/// </summary>
		private bool getTypeIconName(string typeName, out string iconName)
		{
			iconName = null;
			if (string.IsNullOrEmpty(typeName))
			{
				return false;
			}

			var type = getTypeFromName(typeName);
			if (type == null)
			{
				return false;
			}

			var attribute = OzReflection.GetCustomAttribute<OzA_Icon>(type);
			if (attribute == null)
			{
				return false;
			}

			iconName = attribute.Name;
			addTypeIconToCache(typeName, iconName);
			return true;
		}

		/// <summary>
		/// Always returns true, so determineTypeIcon ignores the result.
		/// </summary>
		private bool getDefaultIcon(string typeNameOfFriend, out OzGPC_ChatFriendIcon icon)
		{
			var typeName = typeof(OzUser).Name;
			if (getTypeIconName_fromCache(typeName, out var iconName))
			{
				if (!string.IsNullOrEmpty(typeNameOfFriend))
				{
					addTypeIconToCache(typeNameOfFriend, iconName);
				}

				icon = new OzGPC_ChatFriendIcon(iconName);
				return true;
			}

			getTypeIconName(typeName, out iconName);
			addTypeIconToCache(typeName, iconName);
			if (!string.IsNullOrEmpty(typeNameOfFriend))
			{
				addTypeIconToCache(typeNameOfFriend, iconName);
			}

			icon = new OzGPC_ChatFriendIcon(iconName);
			return true;
		}

		private bool getTypeIcon_fromCache(string typeName, out OzGPC_ChatFriendIcon icon)
		{
			if (string.IsNullOrEmpty(typeName))
			{
				icon = null;
				return false;
			}

			if (!getTypeIconName_fromCache(typeName, out var iconName))
			{
				icon = null;
				return false;
			}

			icon = new OzGPC_ChatFriendIcon(iconName);
			return true;
		}

		/// <summary>
		/// Callers pass only non-empty names, because a Dictionary lookup throws on a null key.
		/// </summary>
		private bool getTypeIconName_fromCache(string typeName, out string icon)
		{
			if (_typeIcons == null)
			{
				_typeIcons = new Dictionary<string, string>();
			}

			lock (_typeIcons)
			{
				if (_typeIcons.ContainsKey(typeName))
				{
					string text = _typeIcons[typeName];
					icon = text;
					return true;
				}
			}

			icon = null;
			return false;
		}

		/// <summary>
		/// The first mapping for a name wins; later adds for the same name are ignored.
		/// </summary>
		private void addTypeIconToCache(string typeName, string iconName)
		{
			if (_typeIcons == null)
			{
				_typeIcons = new Dictionary<string, string>();
			}

			lock (_typeIcons)
			{
				if (!_typeIcons.ContainsKey(typeName))
				{
					_typeIcons.Add(typeName, iconName);
				}
			}
		}

		private Type getTypeFromName(string typeName)
		{
			return OzReflection.FindTypeByName(typeName);
		}
	}
}
