/*
 * Converts managed items to and from rows of strings using the properties marked with OzA_Export.
 * Export walks those properties in their Order and flattens nested managed items into the same
 * row. Import matches column names to each attribute's Name and converts the row's text into the
 * property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzManagedItemImportExport
    {
        /// <summary>
        /// Returns null rather than an empty array when the item yields no values.
        /// </summary>
        public static string[] Export(OzManagedItem item)
        {
            var list = item.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Export))
                .OrderBy(x => x.GetAttribute<OzA_Export>()
                    .Order)
                .ToList();
            List<string> rList = new List<string>();
            foreach (var prop in list)
            {
                exportProp(item, prop, rList);
            }

            if (rList.Count == 0)
            {
                return null;
            }

            return rList.ToArray();
        }

        private static void exportProp(OzManagedItem item, OzPropertyDesc prop, List<string> list)
        {
            try
            {
                object value = prop.GetValue(item, false);
                // A null nested managed item still takes as many empty cells as an empty instance
                // of its type exports, so later columns keep their positions, e.g. a nested type
                // exporting three values adds three empty strings.
                if (value == null)
                {
                    var count = 1;
                    if (typeof(OzManagedItem).IsAssignableFrom(prop.PropertyType))
                    {
                        var empty = Export((OzManagedItem)Activator.CreateInstance(prop.PropertyType));
                        count = empty?.Length ?? 1;
                    }

                    for (var i = 0; i < count; i++)
                    {
                        list.Add("");
                    }
                }
                else if (value is string)
                {
                    list.Add(CyneTraStrings.Trim(value.ToString()));
                }
                else if (value is OzManagedItem managedItem)
                {
                    var recursiveCall = Export(managedItem);
                    list.AddRange(recursiveCall);
                }
                else
                {
                    list.Add(CyneTraStrings.Trim(value.ToString()));
                }
            }
            catch
            {
                // Any failure while reading or converting a property adds a single empty cell.
                list.Add("");
            }
        }

        /// <summary>
        /// Columns with no matching property are ignored. Each value is first tried with
        /// Convert.ChangeType and, when that fails, passed to a constructor of the property type
        /// that takes the string. Returns false if anything throws, which can leave the item partly
        /// filled.
        /// </summary>
        public static bool Import(OzManagedItem item, string[] columnames, string[] row)
        {
            try
            {
                var list = item.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Export));
                for (var i = 0; i < columnames.Length; i++)
                {
                    var prop = list.Find(x => x.GetAttribute<OzA_Export>()
                                            .Name == columnames[i]);
                    if (prop != null)
                    {
                        object copier = null;
                        var newType = prop.PropertyType;
                        try
                        {
                            copier = Convert.ChangeType(row[i], newType);
                        }
                        catch
                        {
                        }

                        if (copier != null)
                        {
                            prop.Info.SetValue(item, Convert.ChangeType(row[i], newType), null);
                        }
                        else
                        {
                            var rvalue = Activator.CreateInstance(newType, row[i]);
                            prop.SetValue(item, rvalue);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        
    }
}
