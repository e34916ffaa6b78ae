/*
 * Reads Windows hardware and system data through WMI queries of the form "Select <property> From
 * <class>". It can return the first value, all values, typed values, or every property of every
 * instance. Most failures are absorbed: the methods return null, default values, partial lists or
 * a fixed text instead of throwing, and only Identifier logs. Once Identifier sees the COM error
 * it treats as shutdown, it stops querying for the rest of the process. Small helpers read a named
 * property from an object that was already fetched.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace Ozeki
{
    /// https://msdn.microsoft.com/en-us/library/aa394582(v=vs.85).aspx
    /// https://msdn.microsoft.com/en-us/library/aa394153(v=vs.85).aspx
    public class OzWindowsIdentifier
    {
        /// <summary>
        /// Identifier sets this flag, and nothing here clears it. The other query methods don't
        /// check it.
        /// </summary>
        static bool _isSystemShuttingDown;

        /// <summary>
        /// Returns the property of the first instance WMI yields. It returns null when there is no
        /// instance, when the value is null, or when the query fails. Example:
        /// ("Win32_ComputerSystemProduct", "UUID") runs "Select UUID From
        /// Win32_ComputerSystemProduct" in root\CIMV2. The names are inserted as given, so together
        /// they must form valid WQL.
        /// </summary>
        public static object Identifier(string hwclass, string hwproperty)
        {
            if (_isSystemShuttingDown)
                return null;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select " + hwproperty + " From " + hwclass);
                ManagementObjectCollection moc = searcher.Get();

                object result = null;
                foreach (ManagementObject mo in moc)
                {
                    result = mo[hwproperty];
                    break;
                }
                return result;
            }
            catch (COMException cex)
            {
                //Windows is shutting down
                if (cex.ErrorCode == -2147023781)
                {
                    _isSystemShuttingDown = true;
                }
                return null;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ZaltaVel.LogSourceKernel, ex, "Could not read hardware id. Class: '" + hwclass + "', Property: '" + hwproperty + "'");
                return null;
            }
        }

        /// <summary>
        /// Returns one entry per instance, nulls included. A failure returns whatever was collected
        /// so far, possibly nothing.
        /// </summary>
        public static List<object> Identifiers(string hwclass, string hwproperty)
        {
            List<object> result = new List<object>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select " + hwproperty + " From " + hwclass);
                ManagementObjectCollection moc = searcher.Get();

                foreach (ManagementObject mo in moc)
                {
                    result.Add(mo[hwproperty]);
                }
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// The (T) cast unboxes, so T must be the exact type WMI returns. For example, asking for a
        /// uint property as int throws, and the catch turns that into default(T). No instance or a
        /// null value also gives default(T), such as 0 for ushort.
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
        /// A null value still adds default(T), so list positions stay aligned with instances. The
        /// searcher uses its default scope, because no namespace is given. A failing cast stops the
        /// loop and keeps the entries added before it.
        /// </summary>
        public static List<T> Identifiers<T>(string hwclass, string hwproperty)
        {
            List<T> result = new List<T>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select " + hwproperty + " From " + hwclass);
                ManagementObjectCollection moc = searcher.Get();

                foreach (ManagementObject mo in moc)
                {
                    object o = mo[hwproperty];
                    if (o != null)
                        result.Add((T)o);
                    else
                        result.Add(default(T));
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/aa394513(v=vs.85).aspx
        /// </summary>
        public static string VolumeIdentifier(string wmiClass, string wmiProperty, string volume)
        {
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            string result = "Not supported.";
            try
            {
                foreach (ManagementObject mo in moc)
                {
                    if (mo[wmiProperty] == null)
                        continue;

                    try
                    {
                        string volumeSerial = mo.Properties[wmiProperty].Value.ToString();
                        if (volumeSerial != string.Empty && mo.Properties["Caption"].Value.ToString() == volume)
                        {
                            result = volumeSerial;
                            break;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// It queries all objects with the given class name.
        /// https://msdn.microsoft.com/en-us/library/aa394582(v=vs.85).aspx
        /// </summary>
        public static List<OzManagedObj> GetAll(string hwclass)
        {
            List<OzManagedObj> result = new List<OzManagedObj>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select * From " + hwclass);
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject o in moc)
                {
                    //each windows object has a name, and list of properties.
                    OzManagedObj obj = new OzManagedObj();
                    foreach (PropertyData pdata in o.Properties)
                    {
                        obj.Properties.Add(new IdentifierValue(pdata.Name, pdata.Value));
                    }
                    result.Add(obj);
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Managed objects contain at least one or more properties, encapsulated as a wmi property
        /// </summary>
        public class OzManagedObj
        {
            /// <summary>
            /// Properties of the windows object
            /// </summary>
            public List<IdentifierValue> Properties { get; set; }

            public OzManagedObj()
            {
                // Starting with an empty list lets callers add properties without a null check.
                Properties = new List<IdentifierValue>();
            }
        }

        /// <summary>
        /// Represents a value of a certain property of a given wmi object.
        /// The value can be any kind of type, and the exact type information of a certain value
        /// is held in the ValueType property.
        /// </summary>
        public class IdentifierValue
        {
            /// <summary>
            /// Name of the property
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Value of the property
            /// </summary>
            public object Value { get; private set; }
            /// <summary>
            /// Underlying type of the value.
            /// </summary>
            public Type ValueType { get; private set; }

            /// <summary>
            /// Wraps the given value to a structure, individualize the .NET Type of the value and the value it self.
            /// </summary>
            /// <param name="name">Name of the property</param>
            /// <param name="value">Value of the property</param>
            public IdentifierValue(string name, object value)
            {
                Name = name;
                Value = value;
                // A null value records typeof(Nullable), so ValueType is never null and ToString
                // can always read its Name.
                if (value != null)
                    ValueType = value.GetType();
                else
                    ValueType = typeof(Nullable);
            }

            public override string ToString()
            {
                // Example: Name "Speed" with a boxed uint 2400 prints "Speed 2400 UInt32".
                return Name + " " + (Value?.ToString()) + " " + ValueType.Name;
            }
        }

        /// <summary>
        /// Matches the property name exactly and case-sensitively. A non-string value gives null
        /// through the as cast, while a missing property or any failure gives "".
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
        /// Returns the value only when it is boxed exactly as ushort. A missing property, a null
        /// value or another boxed type all end in 0, the last two through the swallowed cast
        /// exception.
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

        /// <summary>
        /// Follows the same rules as GetUInt16Value, but the value must be boxed as uint.
        /// </summary>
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
