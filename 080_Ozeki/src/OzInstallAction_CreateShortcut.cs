using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A shortcut of a product (Name: the shortcut's name). The installer keeps a reference file
    /// per product and shortcut, references.boot.&lt;product&gt;.&lt;version&gt;.&lt;shortcut&gt;.txt in
    /// the Ozeki folder; on Linux a shortcut is a .desktop file.
    /// </summary>
    [DataContract(Name = "OzInstallAction_CreateShortcut", Namespace = "Ozeki")]
    public class OzInstallAction_CreateShortcut : OzInstallAction
    {
        [DataMember]
        public string Name;

        public static string GetReferenceFilePath(string productName, string productVersion, string shortcutName, Func<string, string> pathEvaluator)
        {
            var fileName = "references.boot." + OzInstallAction_BootIniFile.GetProductFileName(productName) + "." + productVersion + "." +
                           CyneTraStrings.ToFileName(shortcutName) + ".txt";
            return pathEvaluator(Path.Combine("%OZEKI%", fileName));
        }

        /// <summary>
        /// "Ozeki SMS Gateway.lnk" gives "ozeki-sms-gateway.desktop".
        /// </summary>
        public static string GetFileNameOnLinux(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant().Replace(' ', '-') + ".desktop";
        }

        public override string ToString()
        {
            return "Create shortcut: " + Name;
        }
    }
}
