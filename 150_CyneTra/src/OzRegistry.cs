/*
 * Stores and retrieves application settings in the Windows registry through two groups of static
 * helpers. The first group is Read, Write, DeleteKeyValue, DeleteSubKeyTree and the two counts. It
 * works under the shared BaseRegistryKey plus SubKey and reports exceptions in a message box
 * unless ErrorDisplay is nonzero. Read and Write upper-case value names with the invariant
 * culture, and Write can switch BaseRegistryKey from LocalMachine to CurrentUser when access is
 * denied. The second group is ReadValue, SaveValue, DeleteKey and GetSubKeys. These take full
 * paths that start with a hive name, split them through ParseBaseKey, and report failure through a
 * bool result and an error string instead of a dialog.
 */
using System;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Globalization;
using CyneTra;

namespace CyneTra
{
    public static class OzRegistry
    {
        /// <summary>
        /// Shared by every method of the first group; once Write replaces it with
        /// Registry.CurrentUser, all of them read and write under HKEY_CURRENT_USER from then on.
        /// </summary>
        public static RegistryKey BaseRegistryKey = Registry.LocalMachine; //HKEY_LOCAL_MACHINE
        /// <summary>
        /// Path relative to BaseRegistryKey, built from the WinForms product name, so every
        /// first-group call addresses "SOFTWARE\\" followed by that name.
        /// </summary>
        public static string SubKey = "SOFTWARE\\" + Application.ProductName;

        /// <summary>
        /// 0 means failures pop up a message box; any other value silences them, while the methods
        /// still return their failure values.
        /// </summary>
        public static int ErrorDisplay = 0;

        private static void ShowErrorMessage(Exception e, string title)
        {
            if (ErrorDisplay == 0)
            {
                MessageBox.Show(e.Message,
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return;
        }

        //Read a registry key
        public static string Read(string keyName)
        {
            //opening the subkey  
            try
            {
                RegistryKey rk = BaseRegistryKey;
                // OpenSubKey opens read-only and yields null for a missing key, so a missing key
                // returns null instead of raising an error.
                RegistryKey subKey = rk.OpenSubKey(SubKey);
                //if it does exist, retrieve the stored values  
                if (subKey != null)
                {
                    try
                    {
                        // GetValue returns null for an absent value; a stored non-string value
                        // makes the cast throw, and the inner catch reports it and returns null.
                        return (string)subKey.GetValue(keyName.ToUpper(CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        ShowErrorMessage(e, "Reading registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                return null;
            }
        }

        //Write a registry key
        public static bool Write(string keyName, object value)
        {
            try
            {
                //opening the subkey  
                RegistryKey rk = BaseRegistryKey;
                RegistryKey subKey;
                try {
                    // CreateSubKey opens the key with write access if it exists and creates it
                    // otherwise.
                    subKey = rk.CreateSubKey(SubKey);
                }
                catch (UnauthorizedAccessException) {
                    // Because this assigns the static field, the switch to HKEY_CURRENT_USER also
                    // holds for every later Read, delete and count call, not only for this write.
                    BaseRegistryKey = Registry.CurrentUser;
                    rk = BaseRegistryKey;
                    subKey = rk.CreateSubKey(SubKey);
                }
                //I have to use CreateSubKey  
                //(create or open it if already exits),  
                //'cause OpenSubKey open a subKey as read-only  
                if (subKey != null)
                {
                    //save the value  
                    subKey.SetValue(keyName.ToUpper(CultureInfo.InvariantCulture), value);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                //catch exception  
                ShowErrorMessage(e, "Writing registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                return false;
            }
        }
        public static bool DeleteKeyValue(string keyName)
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                // CreateSubKey creates the key if it is absent, so the null branch is rarely
                // taken; deleting a value that does not exist makes DeleteValue throw, and the
                // catch then returns false.
                RegistryKey subKey = rk.CreateSubKey(SubKey);
                // If tracker key dont exists in the registry just return  
                if (subKey == null)
                {
                    return true;
                }
                //else delete the key  
                else
                {
                    subKey.DeleteValue(keyName);
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }
        public static bool DeleteSubKeyTree()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                // Existence is checked first so that a missing key counts as success instead of
                // DeleteSubKeyTree throwing.
                RegistryKey subKey = rk.OpenSubKey(SubKey);
                // If tracker key dont exists in the registry just return  
                if (subKey != null)
                {
                    rk.DeleteSubKeyTree(SubKey);
                }
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }

        public static int SubKeyCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                RegistryKey subKey = rk.OpenSubKey(SubKey);
                // If tracker key dont exists in the registry just return  
                return (subKey != null)? subKey.SubKeyCount : 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + SubKey);
                return 0;
            }
        }

        public static int ValueCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                RegistryKey subKey = rk.OpenSubKey(SubKey);
                // If tracker key dont exists in the registry just return  
                return (subKey != null) ? subKey.ValueCount : 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving keys of " + SubKey);
                return 0;
            }
        }

        /// <summary>
        /// Whenever the read fails, this returns defaultValue.
        /// </summary>
        public static string ReadValue(string keyName, string valueName, string defaultValue,
            bool useDefaultOnEmpty)
        {
            string errorMessage;
            string retValue;

            // Passes useDefaultOnError as true, so a missing key or an exception already puts
            // defaultValue in retValue.
            if (ReadValue(keyName, valueName, defaultValue, true, useDefaultOnEmpty, out retValue, out errorMessage))
            {
                return (retValue);
            }
            else
            {
                return (defaultValue);
            }
        }

        //Extract key from subKeyPath
        private static bool ParseBaseKey(ref string keyName, out RegistryKey baseKey)
        {
            // The prefix plus one separator is cut off and trailing backslashes are trimmed. For
            // example, "HKEY_LOCAL_MACHINE\\SOFTWARE\\App\\" skips 18+1 characters and becomes
            // "SOFTWARE\\App".
            if (keyName.StartsWith("HKEY_LOCAL_MACHINE"))
            {
                baseKey = Registry.LocalMachine;
                int skipLength = "HKEY_LOCAL_MACHINE".Length;
                keyName = keyName.Substring(skipLength + 1).TrimEnd('\\');
                return (true);
            }
            else if (keyName.StartsWith("HKEY_CURRENT_USER"))
            {
                baseKey = Registry.CurrentUser;
                int skipLength = "HKEY_CURRENT_USER".Length;
                keyName = keyName.Substring(skipLength + 1).TrimEnd('\\');
                return (true);
            }
            else
            {
                // Any other path is left unchanged and resolves under HKEY_CURRENT_USER; every
                // caller ignores the false result.
                baseKey = Registry.CurrentUser;
                return (false);
            }
        }
        /// <summary>
        /// Wraps the object overload. A Byte[] result is returned as is; any other result maps to
        /// a null array.
        /// </summary>
        public static bool ReadValue(string keyName, string valueName, Byte[] defaultValue,
            bool useDefaultOnError, bool useDefaultOnEmpty,
            out Byte[] retValue, out string errorMessage)
        {
            object dv = defaultValue;
            bool result = ReadValue(keyName, valueName, dv, useDefaultOnError, useDefaultOnEmpty,
                out object rv, out errorMessage);
            // The as cast gives null for anything that is not a byte array, including the "" that
            // is stored when useDefaultOnError is false.
            retValue = rv as Byte[];
            return (result);
        }
        public static bool ReadValue(string keyName, string valueName, string defaultValue, 
            bool useDefaultOnError, bool useDefaultOnEmpty,
            out string retValue, out string errorMessage)
        {
            object dv = defaultValue;
            bool result =  ReadValue(keyName, valueName, dv, useDefaultOnError, useDefaultOnEmpty,
                out object rv, out errorMessage);
            // rv is null when the value is absent, and that null is passed through as retValue.
            if ( rv != null)
            {
                retValue = (string)rv;
                return (result);
            } else
            {
                retValue = null;
                return (result);
            }
        }
        public static bool ReadValue(string keyName, string valueName, object defaultValue, 
            bool useDefaultOnError, bool useDefaultOnEmpty,
            out object retValue, out string errorMessage)
        {
            try
            {
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);

                // Opens with QueryValues rights only, which is all GetValue needs.
                RegistryKey rk = baseKey.OpenSubKey(keyName,
                    RegistryKeyPermissionCheck.ReadSubTree,
                        RegistryRights.QueryValues);
                    
                if (rk != null)
                {
                    retValue = rk.GetValue(valueName);
                    // Only an empty string triggers the default; an absent value still returns
                    // true, with null in retValue.
                    if (retValue is string && (string)retValue == "" && useDefaultOnEmpty)
                    {
                        retValue = defaultValue;
                    }
                    errorMessage = "";
                    return (true);
                }
                else
                {
                    // When useDefaultOnError is false the caller gets an empty string, not null.
                    retValue = (useDefaultOnError) ? defaultValue : "";
                    errorMessage = "Could not read value from registry " + keyName + "\\" + valueName + ".";
                    return (false);
                }
            }
            catch (Exception vbe)
            {
                retValue = (useDefaultOnError) ? defaultValue : "";
                errorMessage = "Could not read value from registry " + keyName + "\\" + valueName + ". " + vbe.Message;
                return (false);
            }
        }
		public static bool DeleteKey(string keyName)
		{
			string errorMessage;
			return DeleteKey(keyName, out errorMessage );
		}
        public static bool DeleteKey(string keyName, out string errorMessage)
        {
            try
            {
                //Extract key (name and path)
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                // Removes the key and everything below it; a missing key throws and is reported as
                // false.
                baseKey.DeleteSubKeyTree(keyName);
                errorMessage = "";
                return (true);
            }
            catch (Exception vbe)
            {
                // keyName here is the stripped path without the hive name, because ParseBaseKey
                // has already rewritten it.
                errorMessage = "Could not delete subkey from registry " + keyName + ";" + vbe.Message;
                return (false);
            }
        }
        public static bool SaveValue(string keyName, string valueName, string newValue)
        {
            string errorMessage;
            // This overload passes createIfNotExists as true, while the errorMessage overload
            // passes false, so only this one creates missing keys.
            return SaveValue(keyName, valueName, newValue,true, out errorMessage);
        }
        //saves a value to the registry given a subkey, the value's name, and the new value
        public static bool SaveValue(string keyName, string valueName, string newValue, out string errorMessage)
        {
            return SaveValue(keyName, valueName, newValue, false, out errorMessage);
        }
        //saves a value to the registry given a subkey, the value's name, and the new value
        public static bool SaveValue(string keyName, string valueName, string newValue, bool createIfNotExists, out string errorMessage)
        {
            try
            {
                RegistryKey baseKey;
                RegistryKey rk;

                //Extract key (name and path)
                ParseBaseKey(ref keyName, out baseKey);

                rk = baseKey.OpenSubKey(keyName,
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.SetValue);
                if (rk == null & createIfNotExists)
                {
                    // The new key is reopened as writable through OpenSubKey rather than kept from
                    // the CreateSubKey result.
                    baseKey.CreateSubKey(keyName);
                    rk = baseKey.OpenSubKey(keyName, true);
                }

                if (rk != null)
                {
                    rk.SetValue(valueName, newValue);
                    errorMessage = "";
                }
                else
                {
                    errorMessage = "Cannot access key.";
                    return (false);
                }
                return (true);
            }
            catch (Exception vbe)
            {
                errorMessage = "Could not save value into registry " + keyName + valueName + ", " + newValue +  ". " + vbe.Message;
                return (false);
            }
        }
        public static bool GetSubKeys(string keyName, out string[] subKeys, out string errorMessage)
        {
			// Keeps the full path, hive name included, for error messages, since ParseBaseKey
			// strips that part from keyName.
			string ekn = keyName;
            try
            {
                //Extract key (name and path)
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                RegistryKey rk = baseKey.OpenSubKey(keyName,
                    RegistryKeyPermissionCheck.ReadSubTree);
                if (rk != null)
                {
                    subKeys = rk.GetSubKeyNames();
                    errorMessage = "";
                    return (true);
                }
                else
                {
                    // Returns an empty array on failure, never null, so callers can loop over it
                    // without a null check.
                    subKeys = new string[0];
                    errorMessage = "Could not open registry key: " + ekn;
                    return (false);
                }
            }
            catch (Exception vbe)
            {
                subKeys = new string[0];
                errorMessage = "Could not retrieve subkey information " + ekn + " " + vbe.Message;
                return (false);
            }
        }
    }
}
