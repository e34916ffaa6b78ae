/*
 * Creates unique item names of the form prefix_N. CreateNameByTypeAllowPreference derives a base
 * name from the item's type description, or takes the preferred name. It picks the item's own
 * manager, or the default manager for T when there is none. CreateNameForItemManager then reads
 * the names already held by that manager and returns the next free number after the highest suffix
 * in use.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ozeki
{
    public static class OzManagedItem_NameMaker
    {
        /// <summary>
        ///     Use NiceTypeName, remove white spaces, and append an _{counter} to make it unique.
        ///     Eg:
        ///     If T is "MultiLoginUser" ->
        ///     If exists "multiloginUser_1" then return "multiloginUser_2", etc.
        ///     If there is no such name, return "multiloginUser_1"
        /// </summary>
        public static string CreateNameByType<T>(object item)
        {
            return CreateNameByType(typeof(T), item);
        }

        public static string CreateNameByType(Type T, object item)
        {
            return CreateNameByTypeAllowPreference(T, item, null);
        }

        public static string CreateNameByTypeAllowPreference(Type T, object item, string preferredName)
        {
            // The description comes from the item's runtime type; T is used only to find a default
            // manager.
            OzEntityDescription entityDescription = OzEntityDescription.Create(item.GetType());
            string niceTypeName = entityDescription.NiceTypeName;
            // Without the attribute, the type name is converted by LcFirstAndSeparateByUc and a
            // warning is logged through the item's log source.
            if (!entityDescription.HasAttribute<OzA_NiceTypeName>())
            {
                niceTypeName = CyneTraStrings.LcFirstAndSeparateByUc(niceTypeName);
                OzLogger.Log((item as OzManagedItem).M.LogSource, LogLevel.WARN,
                    "Please put an OzA_NiceTypeName attribute on type " + entityDescription.NiceTypeName);
            }

            niceTypeName = CyneTraStrings.LcFirstIfNotAllCaps(niceTypeName);
            if (!String.IsNullOrEmpty(preferredName))
            {
                // A preferred name replaces the type-derived name entirely, but the warning above
                // is still logged.
                niceTypeName = preferredName;
            }

            OzItemManager manager = ((item as OzManagedItem).M.GetItemManager() as OzItemManager);
            if ((manager == null))
            {
                manager = OzDefaultItemManagerList.GetDefaultItemManager(T);
            }

            return CreateNameForItemManager(niceTypeName, manager);
        }

        public static string CreateNameForItemManager(string preferedName, OzItemManager itemManager)
        {
            // The chosen name is reduced to letters and digits, then "_" is appended, so every
            // generated name ends in _N.
            string prefix = CyneTraStrings.ToLettersAndNumbersOnly(preferedName) + "_";
            if ((itemManager == null))
            {
                // With no manager there is nothing to compare against, so the first number is
                // used.
                return prefix + "1";
            }

            List<string> sameNameList = getItemListWithSameNamePrefix(prefix, itemManager);
            return determineNextName(prefix, sameNameList);
        }

        private static string determineNextName(string prefix, List<string> items)
        {
            // Example with prefix "user_" and names "user_1", "user_3", "user_x": the counter goes
            // 1→2→4, and "user_x" fails to parse, giving "user_4". Gaps are not reused, and
            // matching is case-sensitive.
            int prefixLen = prefix.Length;
            int preferedSuffixNum = 1;
            foreach (var item in items)
            {
                int i;
                // Names that only contain the prefix somewhere else, such as "myuser_5" for
                // "user_", are rejected here by the start-of-string check.
                if (!String.IsNullOrEmpty(item) && item.Length > prefixLen && prefix == item.Substring(0, prefixLen) &&
                    Int32.TryParse(item.Substring(prefixLen), out i) && i >= preferedSuffixNum)
                {
                    preferedSuffixNum = i + 1;
                }
            }

            return prefix + preferedSuffixNum;
        }

        private static List<string> getItemListWithSameNamePrefix(string prefix, OzItemManager itemManager)
        {
            List<string> sameNameList = new List<string>();
            // Items without a name, or that are not OzManagedItemWithName, are skipped.
            foreach (OzManagedItem item in itemManager.GetItems())
            {
                OzManagedItemWithName namedItem = item as OzManagedItemWithName;
                if ((namedItem != null) && !namedItem.IsNameNullOrEmpty() && namedItem.Name.Contains(prefix))
                {
                    sameNameList.Add(namedItem.Name);
                }
            }

            return sameNameList;
        }
    }
}
