/*
 * Base install action for boot.ini files that holds the install directory prefix, install
 * directory, product name and version. From these it derives two paths, a boot.ini directly in the
 * install directory for the starter executable and a product-specific boot file in its Boot
 * folder. Each path is built with the prefix unexpanded and then passed through a path evaluator,
 * PathEvaluator unless the caller supplies another.
 */
using Ozeki.Common;

using System;


using System.IO;


using System.Runtime.Serialization;


namespace Ozeki
{
    /// <summary>
    /// Creates the boot.ini files that the boot loaders (Ozeki-Sms-Installer.exe, Ozeki-SMS-Gateway.exe, Ozeki.exe) uses.
    /// </summary>
    [DataContract(Name = "OzInstallAction_BootIniFile", Namespace = "Ozeki")]
    public abstract class OzInstallAction_BootIniFile : OzInstallAction
    {
        /// <summary>
        /// Leading character that marks boot.ini content as explicit; the subclass puts it before
        /// paths it writes.
        /// </summary>
        protected const char EXPLICIT_CONTENT = '!';
        /// <summary>
        /// The prefix of the installation dir. It most cases it should be &quot;%OZEKI%&quot;.
        /// </summary>
        [DataMember]
        public string InstallDirPrefix;
        /// <summary>
        /// The installation dir. It most cases it should be &quot;\Ozeki\Ozeki-SMS-Gateway&quot;.
        /// </summary>
        [DataMember]
        public string InstallDir;
        [DataMember]
        public string ProductName;
        [DataMember]
        public string ProductVersion;

        /// <summary>
        /// Hashes both the prefix and the install dir.
        /// </summary>
        public override string GetMD5()
        {
            // Null fields count as empty strings, so a missing install dir still hashes.
            string str =
                (InstallDirPrefix ?? "") +
                (InstallDir ?? "");
            return OzMD5.CalculateMD5(str);
        }

        public OzInstallAction_BootIniFile() :
            base()
        {
            InstallDirPrefix = @"%OZEKI%";
        }

        protected string GetBootIniPathOfStarterExe()
        {
            return GetBootIniPathOfStarterExe(PathEvaluator);
        }
        protected string GetBootIniPathOfStarterExe(Func<string, string> pathEvaluator)
        {
            // With prefix %OZEKI% and InstallDir Ozeki-SMS-Gateway this gives
            // %OZEKI%\Ozeki-SMS-Gateway\boot.ini on Windows, which the evaluator then resolves.
            var installdirPostfix = Path.Combine(InstallDirPrefix, InstallDir, "boot.ini");
            var path = pathEvaluator(installdirPostfix);
            return path;
        }
        protected string GetBootIniPathOfProductDlls()
        {
            return GetBootIniPathOfProductDlls(PathEvaluator);
        }
        public string GetBootIniPathOfProductDlls(Func<string, string> pathEvaluator)
        {
            var installdirPostfix = Path.Combine(InstallDirPrefix, InstallDir, "Boot", GetBootIniFileNameOfProductDlls());
            var path = pathEvaluator(installdirPostfix);
            return path;
        }
        protected string GetBootIniFileNameOfProductDlls()
        {
            return GetBootIniFileName(ProductName, ProductVersion);
        }
        /// <summary>
        /// Example: if ToFileName leaves SMS_Gateway unchanged, product SMS_Gateway version 1.2.3
        /// gives boot.sms.gateway.1.2.3.ini.
        /// </summary>
        public static string GetBootIniFileName(string productName, string productVersion)
        {
            var prodName = GetProductFileName(productName);
            return @"boot." + prodName + "." + productVersion + ".ini";
        }
        public static string GetProductFileName(string productName)
        {
            return CyneTraStrings.ToFileName(productName).ToLowerInvariant().Replace("_", ".");
        }
    }
}
