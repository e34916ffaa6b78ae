/*
 * Provides abstract registry access with one process-wide instance: SetInstance stores a backend
 * object and Instance hands it out, null until set. The backend implements the abstract save,
 * read, delete and count members. The base supplies typed ReadValue wrappers that forward to the
 * object-based ReadValue and cast the result, and short overloads that fix a flag or drop the
 * error message. Instance is a plain static field with no locking.
 */
using System;
using System.Linq;

namespace Ozeki
{
	public abstract class OzRegistryHandler
	{
		/// <summary>
		/// Shared by every caller; each SetInstance call replaces it.
		/// </summary>
		private static OzRegistryHandler _instance;
		public static int ErrorDisplay = 0;

		/// <summary>
		/// Unnumbered members continue from the one before, so ExpandString is 2, Binary 3 and
		/// DWord 4; with MultiString 7 and QWord 11, the numbers are those of
		/// Microsoft.Win32.RegistryValueKind, so a backend can cast between the two enums.
		/// </summary>
		public enum OzRegistryValueKind
		{
			/// <summary>
			/// None - No data type.
			/// </summary>
			None = -1,
			/// <summary>
			/// Unknown - Indicates that an error occurred while retrieving the value's registry data type.
			/// </summary>
			Unknown = 0,
			/// <summary>
			/// String - Specifies a null-terminated string. Equivalent to REG_SZ.
			/// </summary>
			String = 1,
			/// <summary>
			/// ExpandString - Specifies a null-terminated string that contains unexpanded references to environment variables that are expanded when the value is retrieved. Equivalent to REG_EXPAND_SZ.
			/// </summary>
			ExpandString,
			/// <summary>
			/// Binary - Specifies binary data in any form. Equivalent to REG_BINARY.
			/// </summary>
			Binary,
			/// <summary>
			/// DWord - Specifies a 32-bit binary number. Equivalent to REG_DWORD.
			/// </summary>
			DWord,
			/// <summary>
			/// MultiString - Specifies an array of null-terminated strings, terminated by using two null characters. Equivalent to REG_MULTI_SZ.
			/// </summary>
			MultiString = 7,
			/// <summary>
			/// QWord - Specifies a 64-bit binary number. Equivalent to REG_QWORD.
			/// </summary>
			QWord = 11
		}

		public abstract bool SaveRegistryKey(string fullkey, string name, string val);
		public abstract bool SaveRegistryKey(string fullkey, string name, Object val, OzRegistryValueKind valueKing);
		public abstract void DeleteRegistryKey(string fullkey, string name);

		public abstract string Read(string keyName);
		public abstract bool Write(string keyName, Object value);
		public abstract bool DeleteKeyValue(string keyName);
		public abstract bool DeleteSubKeyTree();
		public abstract int SubKeyCount();
		public abstract int ValueCount();

		public string ReadValue(string keyName, string valueName, string defaultValue, bool useDefaultOnEmpty)
		{
			string em, value = null;
			// Passes useDefaultOnError as true, and a false result gives defaultValue whatever the
			// backend put in value; a true result gives value as is, even when that is null.
			return ReadValue(keyName, valueName, defaultValue, true, useDefaultOnEmpty, out value, out em) ? value : defaultValue;
		}

		/// <summary>
		/// Reads binary value from the registry. The computer's registry is hierarchical, and therefore the valueName 
		/// parameter can contain "path to value". Example: Software\\ozeki\\server\\Services\\SampleService, Status, Stopped
		/// </summary>
		/// <param name="keyName">The name of the registry key to be read</param>
		/// <param name="valueName">The name of the subvalue to be read</param>
		/// <param name="defaultValue">If the useDefaultOnError or useDefaultOnEmpty are set, this value will be returned</param>
		/// <param name="useDefaultOnError">If this flag is true and there is an error reading the value, the defaultValue will be returned instead.</param>
		/// <param name="useDefaultOnEmpty">If this flag is true and reading the key results in empty value, the defaultValue will be returned instead.</param>
		/// <returns></returns>
		public bool ReadValue(string keyName, string valueName, byte[] defaultValue, bool useDefaultOnError, bool useDefaultOnEmpty, out byte[] retValue, out string errorMessage)
		{
			Object o;
			// The default is passed as object so the one abstract ReadValue serves every value
			// type.
			Object val = defaultValue;
			// Forward to generic implementation
			bool ok = ReadValue(keyName, valueName, val, useDefaultOnError, useDefaultOnEmpty, out o, out errorMessage);

			// Providing null safety
			if (o != null)
			{
				// A direct cast: a non-null value of another type, such as a string, throws
				// InvalidCastException rather than giving null.
				retValue = (byte[])o;
				return ok;
			}
			else
			{
				retValue = null;
				// A null read gives a null retValue while ok is passed through unchanged, so
				// success can come with no value.
				return ok;
			}
		}

		/// <summary>
		/// Reads string value from the registry. The computer's registry is hierarchical, and therefore the valueName parameter can contain "path to value". Example: Software\\ozeki\\server\\Services\\SampleService, Status, Stopped
		/// </summary>
		/// <param name="keyName">The name of the registry key to be read</param>
		/// <param name="valueName">The name of the subvalue to be read</param>
		/// <param name="defaultValue">If the useDefaultOnError or useDefaultOnEmpty are set, this value will be returned</param>
		/// <param name="useDefaultOnError">If this flag is true and there is an error reading the value, the defaultValue will be returned instead.</param>
		/// <param name="useDefaultOnEmpty">If this flag is true and reading the key results in empty value, the defaultValue will be returned instead.</param>
		/// <returns></returns>
		public bool ReadValue(string keyName, string valueName, string defaultValue, bool useDefaultOnError, bool useDefaultOnEmpty, out string retValue, out string errorMessage)
		{
			Object o;
			Object val = defaultValue;
			// Forward to generic implementation
			bool ok = ReadValue(keyName, valueName, val, useDefaultOnError, useDefaultOnEmpty, out o, out errorMessage);

			// Providing null safety
			if (o != null)
			{
				// Same cast as the byte[] overload: a non-string value such as a byte[] throws
				// InvalidCastException.
				retValue = (string)o;
				return ok;
			}
			else
			{
				retValue = null;
				return ok;
			}
		}

		/// <summary>
		/// The backend decides here how the two flags and defaultValue apply; every typed overload
		/// ends in this call.
		/// </summary>
		public abstract bool ReadValue(string keyName, string valueName, object defaultValue, bool useDefaultOnError, bool useDefaultOnEmpty, out object retValue, out string errorMessage);

		public abstract bool DeleteKey(string keyName, out string errorMessage);

		public bool DeleteKey(string keyName)
		{
			string em = null;
			// The error message is dropped; only the success flag reaches the caller.
			return DeleteKey(keyName, out em);
		}

		public abstract bool SaveValue(string keyName, string valueName, string newValue);

		/// <summary>
		/// Saves the new value in registry. The computer's registry is hierarchical, and therefore the valueName parameter can contain "path to value". Example: Software\\ozeki\\server\\Services\\SampleService, Status, Stopped
		/// </summary>
		/// <param name="keyName">The name of the registry key parent holding the subkey to be set</param>
		/// <param name="valueName">The name of the subkey (can be path like) to be set. See keyName for example</param>
		/// <param name="newValue">The new value for the key</param>
		/// <returns></returns>
		public abstract bool SaveValue(string keyName, string valueName, string newValue, out string errorMessage);

		/// <summary>
		/// Saves the new value in registry. The computer's registry is hierarchical, and therefore the valueName parameter can contain "path to value". Example: Software\\ozeki\\server\\Services\\SampleService, Status, Stopped
		/// </summary>
		/// <param name="keyName">The name of the registry key parent holding the subkey to be set</param>
		/// <param name="valueName">The name of the subkey (can be path like) to be set. See keyName for example</param>
		/// <param name="newValue">The new value for the key</param>
		/// <param name="createIfNotExists">Force creation of the value if does not exists</param>
		/// <returns></returns>
		public abstract bool SaveValue(string keyName, string valueName, string newValue, bool createIfNotExists, out string errorMessage);

		/// <summary>
		/// Gets all the subkeys under the given key
		/// </summary>
		/// <param name="keyName">The name of the key to give back the list of the subkeys</param>
		/// <returns>Generally serves the listing of the subkeys, when returns a valid value of list of names of the subkeys</returns>
		public abstract bool GetSubKeys(string keyName, out string[] subKeys, out string errorMessage);

		public static void SetInstance(OzRegistryHandler instance)
		{
			// The last call wins, and passing null makes Instance return null again.
			_instance = instance;
		}

		public static OzRegistryHandler Instance
		{
			// Null until SetInstance has been called.
			get { return _instance; }
		}
	}
}
