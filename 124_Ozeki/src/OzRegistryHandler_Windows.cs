using Microsoft.Win32;
using System;
using System.Globalization;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of OzRegistryHandler using the Microsoft.Win32 API.
    /// </summary>
    public class OzRegistryHandler_Windows : OzRegistryHandler
    {
        /// <summary>
        /// Registry root hive identifier for LocalMachine.
        /// </summary>
        private const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Registry root hive identifier for CurrentUser.
        /// </summary>
        private const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";

        /// <summary>
        /// Takes over the registry handler implementation by setting the instance to this Windows-specific implementation.
        /// </summary>
        public static void TakeOver()
        {
            // Replaces the currently registered registry handler for all later callers.
            SetInstance(new OzRegistryHandler_Windows());
        }

        /// <summary>
        /// Initializes a new instance of the OzRegistryHandler_Windows class.
        /// Sets the base registry key to LocalMachine and subkey to "SOFTWARE\" + Application.ProductName.
        /// </summary>
        public OzRegistryHandler_Windows()
        {
            // Defaults to LocalMachine; Write can switch this permanently to CurrentUser after an
            // access failure.
            BaseRegistryKey = Registry.LocalMachine;
            // The subkey follows the product name, so renaming the product moves where settings
            // are read and written.
            SubKey = @"SOFTWARE\" + Application.ProductName;
        }

        /// <summary>
        /// Gets or sets the base registry key (root hive) currently being worked with.
        /// </summary>
        /// <value>
        /// The base registry key. Can be changed to work with Registry.CurrentUser instead of Registry.LocalMachine.
        /// </value>
        public RegistryKey BaseRegistryKey { get; set; }

        /// <summary>
        /// Gets or sets the registry subkey for the current application.
        /// </summary>
        /// <value>
        /// The subkey path. Default format is "SOFTWARE\&lt;ApplicationName&gt;".
        /// </value>
        /// <remarks>
        /// Can be changed to open keys relating to the current application.
        /// </remarks>
        public string SubKey { get; set; }

        /// <summary>
        /// Saves a string value to the Windows registry under the specified full key path.
        /// Automatically detects the root hive (LocalMachine or CurrentUser) and creates necessary subkeys.
        /// </summary>
        /// <param name="fullkey">The full registry key path including the root hive identifier.</param>
        /// <param name="name">The name of the value to save.</param>
        /// <param name="val">The string value to save.</param>
        /// <returns>True if the value was saved successfully, false if an exception occurred.</returns>
        public override bool SaveRegistryKey(string fullkey, string name, string val)
        {
            // Delegates with a String kind to the private overload selected by the
            // RegistryValueKind type.
            return SaveRegistryKey(fullkey, name, val, RegistryValueKind.String);
        }

        /// <summary>
        /// Saves an object value to the Windows registry under the specified full key path with the specified value kind.
        /// Automatically detects the root hive (LocalMachine or CurrentUser) and creates necessary subkeys.
        /// </summary>
        /// <param name="fullkey">The full registry key path including the root hive identifier.</param>
        /// <param name="name">The name of the value to save.</param>
        /// <param name="val">The object value to save.</param>
        /// <param name="valueKind">The data type kind of the value.</param>
        /// <returns>True if the value was saved successfully, false if an exception occurred.</returns>
        public override bool SaveRegistryKey(string fullkey, string name, object val, OzRegistryValueKind valueKind)
        {
            // The named argument picks the private RegistryValueKind overload rather than this
            // method.
            RegistryValueKind v = (RegistryValueKind)valueKind;
            return SaveRegistryKey(fullkey, name, val, valueKind: v);
        }
        
        /// <summary>
        /// Saves an object value to the Windows registry under the specified full key path with the specified Windows registry value kind.
        /// Automatically detects the root hive (LocalMachine or CurrentUser) and creates necessary subkeys.
        /// </summary>
        /// <param name="fullkey">The full registry key path including the root hive identifier.</param>
        /// <param name="name">The name of the value to save.</param>
        /// <param name="val">The object value to save.</param>
        /// <param name="valueKind">The Windows registry value kind.</param>
        /// <returns>True if the value was saved successfully, false if an exception occurred.</returns>
        private bool SaveRegistryKey(string fullkey, string name, object val, RegistryValueKind valueKind)
        {
            // A path with neither recognised prefix falls back to LocalMachine with an empty
            // subkey, so the value is written on the hive root itself.
            RegistryKey reg = Registry.LocalMachine;
            string subkey = "";

            // Prefix match is case-sensitive ordinal-culture StartsWith; "HKLM" or lowercase hive
            // names are not recognised.
            if (fullkey.StartsWith(HKEY_LOCAL_MACHINE))
            {
                // The +1 skips the separator after the hive name, e.g.
                // "HKEY_LOCAL_MACHINE\SOFTWARE\X" gives "SOFTWARE\X"; a key equal to the bare hive
                // name throws here, outside the try.
                subkey = fullkey.Substring(HKEY_LOCAL_MACHINE.Length + 1);
                reg = Registry.LocalMachine;
            }
            else if (fullkey.StartsWith(HKEY_CURRENT_USER))
            {
                subkey = fullkey.Substring(HKEY_CURRENT_USER.Length + 1);
                reg = Registry.CurrentUser;
            }

            try
            {
                // CreateSubKey opens an existing key or creates the whole missing path; the
                // returned handle is not disposed.
                RegistryKey openedKey = reg.CreateSubKey(subkey);
                openedKey.SetValue(name, val, valueKind);
                return true;
            }
            catch
            {
                // Every failure, including lack of rights on LocalMachine, is reported only as
                // false.
                return false;
            }
        }

        /// <summary>
        /// Deletes a registry value from the Windows registry under the specified full key path.
        /// Automatically detects the root hive (LocalMachine or CurrentUser).
        /// </summary>
        /// <param name="fullkey">The full registry key path including the root hive identifier.</param>
        /// <param name="name">The name of the value to delete.</param>
        /// <remarks>
        /// No return value is provided. All exceptions during deletion are silently suppressed.
        /// </remarks>
        public override void DeleteRegistryKey(string fullkey, string name)
        {
            // Same hive resolution as SaveRegistryKey, including the LocalMachine fallback for
            // unrecognised prefixes.
            RegistryKey reg = Registry.LocalMachine;
            string subkey = "";

            if (fullkey.StartsWith(HKEY_LOCAL_MACHINE))
            {
                subkey = fullkey.Substring(HKEY_LOCAL_MACHINE.Length + 1);
                reg = Registry.LocalMachine;
            }
            else if (fullkey.StartsWith(HKEY_CURRENT_USER))
            {
                subkey = fullkey.Substring(HKEY_CURRENT_USER.Length + 1);
                reg = Registry.CurrentUser;
            }

            try
            {
                // Creates the key if it is missing, so deleting from a nonexistent key leaves an
                // empty key behind.
                RegistryKey openedKey = reg.CreateSubKey(subkey);
                // DeleteValue throws when the value is absent; that is swallowed, so callers
                // cannot tell deleted from missing.
                openedKey?.DeleteValue(name);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Displays an error message dialog to the user if error display is enabled.
        /// </summary>
        /// <param name="e">The exception whose message should be displayed.</param>
        /// <param name="title">The title of the error dialog.</param>
        private void ShowErrorMessage(Exception e, string title)
        {
            // Dialogs appear only when ErrorDisplay is Show; otherwise errors are silent and only
            // the return value signals them.
            if (ErrorDisplay == DisplaySettings.Show)
            {
                MessageBox.Show(e.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads a string value from the subkey of the current application in the currently set base registry key.
        /// Default base is LocalMachine and default subkey is "SOFTWARE\&lt;ApplicationName&gt;".
        /// </summary>
        /// <param name="keyName">The name of the key to read from (will be converted to uppercase).</param>
        /// <returns>Returns the requested string value. Returns null if opening the subkey or subkey value fails.</returns>
        /// <remarks>
        /// Exceptions during read operations are displayed in an error message dialog if error display is enabled.
        /// </remarks>
        public override string Read(string keyName)
        {
            try
            {
                // A missing subkey returns null without any dialog.
                RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);
                if (rk == null) return null;
                try
                {
                    // Value names are upper-cased with the invariant culture, so they must match
                    // what Write stored; a non-string value throws the cast and is reported.
                    return (string)rk.GetValue(keyName.ToUpper(CultureInfo.InvariantCulture));
                }
                catch (Exception e)
                {
                    // The inner catch covers GetValue and the cast; the outer one covers opening
                    // the key.
                    ShowErrorMessage(e, "Reading registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                    return null;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                return null;
            }
        }

        /// <summary>
        /// Writes a value to the subkey of the current application in the currently set base registry key.
        /// Default base is LocalMachine and default subkey is "SOFTWARE\&lt;ApplicationName&gt;".
        /// If inadequate access rights occur while retrieving the base registry key, an attempt is made to work with CurrentUser instead of LocalMachine.
        /// Please note that writing in LocalMachine will only work if the application has high enough elevated privileges.
        /// </summary>
        /// <param name="keyName">The name of the key to write to (will be converted to uppercase).</param>
        /// <param name="value">The value to write.</param>
        /// <returns>Returns true if the requested registry value (even if empty) is successfully set.</returns>
        public override bool Write(string keyName, object value)
        {
            try
            {
                // The fallback below changes BaseRegistryKey itself, so after one access failure
                // every later Read, Write and delete uses CurrentUser.
                RegistryKey registryKey = BaseRegistryKey;
                RegistryKey rk;
                try
                {
                    rk = registryKey.CreateSubKey(SubKey);
                }
                catch (UnauthorizedAccessException)
                {
                    // Only UnauthorizedAccessException triggers the switch; other failures go to
                    // the outer catch.
                    BaseRegistryKey = Registry.CurrentUser;
                    registryKey = BaseRegistryKey;
                    rk = registryKey.CreateSubKey(SubKey);
                }
                if (rk == null)
                    return false;
                // The value kind is inferred from the runtime type of value by SetValue.
                rk.SetValue(keyName.ToUpper(CultureInfo.InvariantCulture), value);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Writing registry " + keyName.ToUpper(CultureInfo.InvariantCulture));
                return false;
            }
        }

        /// <summary>
        /// Deletes the current key in the currently set sub key.
        /// </summary>
        /// <param name="keyName">The name of the key to delete.</param>
        /// <returns>Returns true if the key was successfully deleted or did not exist. Returns false if an exception occurred.</returns>
        public override bool DeleteKeyValue(string keyName)
        {
            try
            {
                // CreateSubKey rather than OpenSubKey, so the subkey is created even when only a
                // delete was asked for.
                RegistryKey rk = BaseRegistryKey.CreateSubKey(SubKey);
                if (rk == null)
                    return true;
                // Throws when the value is absent, so a missing value returns false despite the
                // summary.
                rk.DeleteValue(keyName);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }

        /// <summary>
        /// Deletes the currently set sub key.
        /// </summary>
        /// <returns>Returns true if the subkey exists and then deleted, or if the subkey did not exist. Returns false if an exception occurred during deletion.</returns>
        public override bool DeleteSubKeyTree()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                // Checking first makes a missing subkey return true instead of throwing.
                if (rk.OpenSubKey(SubKey) != null)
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

        /// <summary>
        /// Gets the count of subkeys under the current sub key.
        /// </summary>
        /// <returns>Returns the count of subkeys under the sub key or 0 if the subkey's value cannot be retrieved or if an exception occurred.</returns>
        public override int SubKeyCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);
                // Missing subkey yields 0, the same as an existing key with no subkeys.
                return rk != null ? rk.SubKeyCount : 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + SubKey);
                return 0;
            }
        }

        /// <summary>
        /// Gets the count of key values in the current sub key.
        /// </summary>
        /// <returns>Returns the count of key values in the sub key or 0 if the subkey's value cannot be retrieved or if an exception occurred.</returns>
        public override int ValueCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);
                // Missing subkey yields 0, indistinguishable from an empty key.
                return rk != null ? rk.ValueCount : 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving keys of " + SubKey);
                return 0;
            }
        }
        
        /// <summary>
        /// Parses a registry key name string to separate the root hive from the subkey path.
        /// </summary>
        /// <param name="keyName">The full registry key path (passed by reference, will be modified).</param>
        /// <param name="baseKey">The output parameter receiving the parsed root registry key.</param>
        /// <returns>
        /// Returns true if the key name was successfully parsed and a valid base key was found (LocalMachine or CurrentUser). 
        /// Returns false if the key does not start with a recognized root hive identifier.
        /// </returns>
        /// <remarks>
        /// The keyName parameter is modified to contain only the subkey path without the root hive identifier.
        /// </remarks>
        private bool ParseBaseKey(ref string keyName, out RegistryKey baseKey)
        {
            // The return value is ignored by all callers, so unknown prefixes silently use
            // CurrentUser with the path unchanged.
            if (keyName.StartsWith(HKEY_LOCAL_MACHINE))
            {
                baseKey = Registry.LocalMachine;

                int skLen = HKEY_LOCAL_MACHINE.Length;
                // Strips the hive name, its separator and any trailing separator:
                // "HKEY_LOCAL_MACHINE\SOFTWARE\X\" and "HKEY_LOCAL_MACHINE\SOFTWARE\X" both give
                // "SOFTWARE\X".
                keyName = keyName.Substring(skLen + 1).TrimEnd('\\');
                return true;
            }
            if (keyName.StartsWith(HKEY_CURRENT_USER))
            {
                baseKey = Registry.CurrentUser;

                int skLen = HKEY_CURRENT_USER.Length;
                keyName = keyName.Substring(skLen + 1).TrimEnd('\\');

                return true;
            }
            // Unrecognised roots default to CurrentUser, unlike SaveRegistryKey, which defaults to
            // LocalMachine.
            baseKey = Registry.CurrentUser;
            return false;
        }

        /// <summary>
        /// Reads a value from the Windows registry with read-only access rights.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="valueName">The name of the value to read.</param>
        /// <param name="defaultValue">The value to return if the value is not found or cannot be read and useDefaultOnError is true.</param>
        /// <param name="useDefaultOnError">If true, returns defaultValue on error; if false, returns empty string on error.</param>
        /// <param name="useDefaultOnEmpty">If true, returns defaultValue if the stored value is empty; if false, returns the empty value.</param>
        /// <param name="retValue">The output parameter receiving the retrieved or default value.</param>
        /// <param name="errorMessage">The output parameter receiving any error message.</param>
        /// <returns>Returns true if the value was successfully read; false if the key could not be opened or an exception occurred.</returns>
        public override bool ReadValue(string keyName, string valueName, object defaultValue, bool useDefaultOnError, bool useDefaultOnEmpty, out object retValue, out string errorMessage)
        {
            try
            {
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                // Requests only QueryValues, so this works on keys where the caller lacks write
                // rights.
                RegistryKey rk = baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues);
                if (rk != null)
                {
                    // A missing value returns true with retValue null; only empty strings are
                    // replaced by the default.
                    retValue = rk.GetValue(valueName);
                    // Non-short-circuit & is harmless here since both sides are plain bools
                    // without side effects.
                    if ((retValue is string && (string)retValue == "") & useDefaultOnEmpty)
                    {
                        retValue = defaultValue;
                    }
                    errorMessage = "";
                    return true;
                }
                retValue = useDefaultOnError ? defaultValue : "";
                // keyName is already stripped of the hive by ParseBaseKey, so the message shows
                // the subkey path only.
                errorMessage = "Could not read value from registry " + keyName + @"\" + valueName + ".";
                return false;
            }
            catch (Exception ex)
            {
                retValue = useDefaultOnError ? defaultValue : "";
                errorMessage = "Could not read value from registry " + keyName + @"\" + valueName + ". " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the specified registry key and all its subkeys from the Windows registry.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="errorMessage">The output parameter receiving any error message.</param>
        /// <returns>Returns true if the key was successfully deleted; false if an exception occurred.</returns>
        public override bool DeleteKey(string keyName, out string errorMessage)
        {
            try
            {
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                // Deletes the whole tree; a missing key throws and is reported as false.
                baseKey.DeleteSubKeyTree(keyName);
                errorMessage = "";
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not delete subkey from registry " + keyName + ";" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Saves a string value to the specified registry key and value name, creating the key if it doesn't exist.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="valueName">The name of the value to save.</param>
        /// <param name="newValue">The value to save.</param>
        /// <returns>Returns true if the value was successfully saved; false if an exception occurred.</returns>
        public override bool SaveValue(string keyName, string valueName, string newValue)
        {
            string msg;
            // This overload creates the key when missing, unlike the out-message overload, which
            // does not.
            return SaveValue(keyName, valueName, newValue,true, out msg);
        }

        /// <summary>
        /// Saves a string value to the specified registry key and value name without creating the key if it doesn't exist.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="valueName">The name of the value to save.</param>
        /// <param name="newValue">The value to save.</param>
        /// <param name="errorMessage">The output parameter receiving any error message.</param>
        /// <returns>Returns true if the value was successfully saved; false if an exception occurred or the key does not exist.</returns>
        public override bool SaveValue(string keyName, string valueName, string newValue, out string errorMessage)
        {
            return SaveValue(keyName, valueName, newValue, false, out errorMessage);
        }
        
        /// <summary>
        /// Saves a string value to the specified registry key and value name with optional key creation.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="valueName">The name of the value to save.</param>
        /// <param name="newValue">The value to save.</param>
        /// <param name="createIfNotExists">If true, creates the registry key if it doesn't exist; if false, fails if the key doesn't exist.</param>
        /// <param name="errorMessage">The output parameter receiving any error message.</param>
        /// <returns>Returns true if the value was successfully saved; false if an exception occurred or the key cannot be accessed.</returns>
        public override bool SaveValue(string keyName, string valueName, string newValue, bool createIfNotExists, out string errorMessage)
        {
            try
            {
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                // Opening with SetValue only; the fallback reopen below asks for full write access
                // instead.
                RegistryKey rk = baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
                if (rk == null & createIfNotExists)
                {
                    // The handle from CreateSubKey is discarded and the key reopened for writing.
                    baseKey.CreateSubKey(keyName);
                    rk = baseKey.OpenSubKey(keyName, true);
                }
                if (rk != null)
                {
                    // SetValue with a string always stores a REG_SZ value.
                    rk.SetValue(valueName, newValue);
                    errorMessage = "";
                }
                else
                {
                    errorMessage = "Cannot access key.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Subkey and value name are concatenated without a separator in this message.
                errorMessage = "Could not save value into registry " + keyName +valueName+", "+ newValue + ". " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Retrieves a collection of subkey names under the specified registry key.
        /// </summary>
        /// <param name="keyName">The full registry key path including the root hive identifier.</param>
        /// <param name="subKeys">The output parameter receiving the collection of subkey names, or empty array if an error occurs.</param>
        /// <param name="errorMessage">The output parameter receiving any error message.</param>
        /// <returns>Returns true if the subkeys were successfully retrieved; false if the key could not be opened or an exception occurred.</returns>
        public override bool GetSubKeys(string keyName, out string[] subKeys, out string errorMessage)
        {
            // Keeps the caller's full path for messages, since ParseBaseKey rewrites keyName.
            string kn = keyName;
            try
            {
                RegistryKey baseKey;
                ParseBaseKey(ref keyName, out baseKey);
                RegistryKey rk = baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree);
                if (rk != null)
                {
                    subKeys = rk.GetSubKeyNames();
                    errorMessage = "";
                    return true;
                }
                else
                {
                    // An empty array, never null, on failure so callers can enumerate without a
                    // check.
                    subKeys = new string[0];
                    errorMessage = "Could not open registry key: " + kn;
                    return false;
                }
            }
            catch (Exception ex)
            {
                subKeys = new string[0];
                errorMessage = "Could not retrieve subkey information " + kn + " " + ex.Message;
                return false;
            }
        }
    }
}
