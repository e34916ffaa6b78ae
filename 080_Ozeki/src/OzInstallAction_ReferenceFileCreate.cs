using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The reference file that tells a product is installed beside the starter:
    /// references.&lt;product&gt;.&lt;version&gt;.txt (the installed manager finds products by them, the
    /// uninstaller deletes them).
    /// </summary>
    [DataContract(Name = "OzInstallAction_ReferenceFileCreate", Namespace = "Ozeki")]
    public class OzInstallAction_ReferenceFileCreate : OzInstallAction
    {
        /// <summary>
        /// E.g. "SMS_Gateway", "1.0.0" give "references.sms.gateway.1.0.0.txt".
        /// </summary>
        public static string GetReferenceFileName(string productName, string productVersion)
        {
            return "references." + OzInstallAction_BootIniFile.GetProductFileName(productName) + "." + productVersion + ".txt";
        }

        /// <summary>
        /// A search pattern: "*" gives "references.*.txt", the files of every product.
        /// </summary>
        public static string GetReferenceFileName(string pattern)
        {
            return "references." + pattern + ".txt";
        }
    }
}
