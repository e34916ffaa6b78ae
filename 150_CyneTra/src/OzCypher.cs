using System;
using System.Security.Cryptography;
using System.Text;

namespace CyneTra
{
    /// <summary>
    /// Protects secrets kept in configuration files (stored with an "_ENC_" prefix) with the
    /// operating system's data protection: for this machine, or for the current user only.
    /// </summary>
    public static class OzCypher
    {
        /// <summary>
        /// Returns the protected text as base64.
        /// </summary>
        public static string Encrypt(string text, bool machineScope)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? ""), null, Scope(machineScope));
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string encrypted, bool machineScope)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, Scope(machineScope));
            return Encoding.UTF8.GetString(data);
        }

        private static DataProtectionScope Scope(bool machineScope)
        {
            return machineScope ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }
    }
}
