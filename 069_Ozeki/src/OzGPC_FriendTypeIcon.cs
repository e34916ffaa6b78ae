/*
 * Chooses an icon for a friend from the friend's TypeName. It first checks a static cache. If the
 * name is not cached, it looks up the OzA_Icon attribute on the type found by reflection. Failing
 * both, it uses OzUser's icon. The cache is shared by all instances and is filled as lookups
 * succeed, so later friends of the same type skip reflection.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FriendTypeIcon : OzGPC_List
    {
        public OzGPC_ChatFriendIcon Icon;
        /// <summary>
        /// Static map from type name to icon path, created on first use and locked during reads and
        /// writes.
        /// </summary>
        private static Dictionary<string, string> _typeIcons;

        public OzGPC_FriendTypeIcon(OzFriend friend)
        {
            Icon = determineTypeIcon(friend);
            Add(Icon);
        }

        /// <summary>
        /// Lookup order: cache, then reflection, then the OzUser default. The default always yields
        /// an icon.
        /// </summary>
        private OzGPC_ChatFriendIcon determineTypeIcon(OzFriend friend)
        {
            OzGPC_ChatFriendIcon icon;
            if (getTypeIcon_fromCache(friend.TypeName, out icon))
            {
                return icon;
            }

            if (getTypeIcon(friend.TypeName, out icon))
            {
                return icon;
            }

            getDefaultIcon(friend.TypeName, out icon);
            return icon;
        }

        private bool getTypeIcon(string typeName, out OzGPC_ChatFriendIcon icon)
        {
            if (getTypeIconName(typeName, out string iconName))
            {
                icon = new OzGPC_ChatFriendIcon(iconName);
                return true;
            }

            icon = null;
            return false;
        }

        /// <summary>
        /// Returns false when the name is empty, no type is found, or the type has no OzA_Icon
        /// attribute. Only a successful lookup is cached.
        /// </summary>
        private bool getTypeIconName(string typeName, out string iconName)
        {
            iconName = null;
            if (string.IsNullOrEmpty(typeName)) { return false; }
            var type = getTypeFromName(typeName);
            if (type == null) { return false; }

            var iconAttr = OzReflection.GetCustomAttribute<OzA_Icon>(type);
            if (iconAttr == null) { return false; }
            iconName = iconAttr.Name;

            addTypeIconToCache(typeName, iconName);

            return true;
        }

        /// <summary>
        /// Besides returning OzUser's icon, it caches that icon under the friend's own type name.
        /// For example, a friend of type "X" with no icon attribute maps "X" to OzUser's icon, so
        /// the next "X" friend is served from the cache.
        /// </summary>
        private bool getDefaultIcon(string typeNameOfFriend, out OzGPC_ChatFriendIcon icon)
        {
            var defaultTypeName = typeof(OzUser).Name;
            if (getTypeIconName_fromCache(defaultTypeName, out string iconpath))
            {
                if (!string.IsNullOrEmpty(typeNameOfFriend))
                {
                    addTypeIconToCache(typeNameOfFriend, iconpath);
                }

                icon = new OzGPC_ChatFriendIcon(iconpath);
                return true;
            }

            getTypeIconName(defaultTypeName, out iconpath);
            // getTypeIconName already caches on success, and addTypeIconToCache ignores existing
            // keys, so this add only matters when that lookup failed.
            addTypeIconToCache(defaultTypeName, iconpath);
            if (!string.IsNullOrEmpty(typeNameOfFriend))
            {
                addTypeIconToCache(typeNameOfFriend, iconpath);
            }

            icon = new OzGPC_ChatFriendIcon(iconpath);
            return true;
        }

        private bool getTypeIcon_fromCache(string typeName, out OzGPC_ChatFriendIcon icon)
        {
            if (string.IsNullOrEmpty(typeName)) { icon = null; return false; }
            if (!getTypeIconName_fromCache(typeName, out string iconname))
            {
                icon = null;
                return false;
            }

            icon = new OzGPC_ChatFriendIcon(iconname);
            return true;
        }

        private bool getTypeIconName_fromCache(string typeName, out string icon)
        {
            if (_typeIcons == null) { _typeIcons = new Dictionary<string, string>(); }
            lock (_typeIcons)
            {
                if (_typeIcons.ContainsKey(typeName))
                {
                    var icon2 = _typeIcons[typeName];
                    icon = icon2;
                    return true;
                }
            }
            icon = null;
            return false;
        }

        /// <summary>
        /// The first value stored for a type name wins. Later adds for the same name are ignored.
        /// </summary>
        private void addTypeIconToCache(string typeName, string iconName)
        {
            if (_typeIcons == null) { _typeIcons = new Dictionary<string, string>(); }
            lock (_typeIcons)
            {
                if (_typeIcons.ContainsKey(typeName)) { return; }
                _typeIcons.Add(typeName, iconName);
            }
        }

        private Type getTypeFromName(string typeName)
        {
            return OzReflection.FindTypeByName(typeName);
        }
    }
}
