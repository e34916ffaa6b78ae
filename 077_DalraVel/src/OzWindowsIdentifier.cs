using System.Management;

namespace DalraVel
{
    /// <summary>
    /// WMI reads (Windows only; on other systems the queries throw and the readers give defaults).
    /// </summary>
    public class OzWindowsIdentifier
    {
        /// <summary>
        /// The property of the first instance of the class; no rows, a null value, a failure or a
        /// value of another type give default(T).
        /// </summary>
        public static T Identifier<T>(string hwclass, string hwproperty)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select " + hwproperty + " From " + hwclass);
                ManagementObjectCollection moc = searcher.Get();

                T result = default(T);
                foreach (ManagementObject mo in moc)
                {
                    object o = mo[hwproperty];
                    if (o == null)
                        break;
                    result = (T)o;
                    break;
                }
                return result;
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// A value that is not a string gives null; a missing name gives "".
        /// </summary>
        public static string GetStringValue(ManagementBaseObject baseObject, string propertyName)
        {
            try
            {
                foreach (var prop in baseObject.Properties)
                {
                    if (prop.Name == propertyName)
                        return prop.Value as string;
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Null, another boxed type or a missing name give 0.
        /// </summary>
        public static ushort GetUInt16Value(ManagementBaseObject baseObject, string propertyName)
        {
            try
            {
                foreach (var prop in baseObject.Properties)
                {
                    if (prop.Name == propertyName)
                        return (ushort)prop.Value;
                }
            }
            catch
            {
            }
            return 0;
        }

        public static uint GetUInt32Value(ManagementBaseObject baseObject, string propertyName)
        {
            try
            {
                foreach (var prop in baseObject.Properties)
                {
                    if (prop.Name == propertyName)
                        return (uint)prop.Value;
                }
            }
            catch
            {
            }
            return 0;
        }
    }
}
