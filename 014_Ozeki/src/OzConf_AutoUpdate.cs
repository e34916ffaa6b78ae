/*
 * Defines the auto update setting, whose only value, the update mode, is stored as its enum name
 * in a plain text file under the shared data folder rather than held in a field. Every read of
 * UpdateMode goes to disk, and every write replaces the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Auto update")]
    [OzA_Description("Configure what to do with new updates.")]
    [DataContract(Name = "OzConf_AutoUpdate", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Update", DescriptionLabel = "Configure what to do with new updates.")]
    public class OzConf_AutoUpdate : OzConf_P
    {
        public const string ConfigID = "AutoUpdate";
        public const OzUpdateMode DEFAULT_UPDATE_MODE = OzUpdateMode.DownloadAndInstall;

        public override string Name { get => "Auto update"; set {} }
        public override string Description { get => "Configure what to do with new updates."; }

        [OzA_Form("UpdateMode", Type = typeof(OzGPC_ComboBox_Enum<OzUpdateMode>), TabPage = "General", GroupBox = "Update mode",
            Description = "Please specify what to do if a new update is available.", Label = "Update mode")]
        public OzUpdateMode UpdateMode
        {
            // Each get re-reads the file, so a change made by another process is seen at once; a
            // missing or unparsable file is reset to DownloadAndInstall.
            get
            {
                return loadUpdateModeFromDisk();
            }
            // Write errors are swallowed, so a failed set leaves the previous stored value in
            // effect.
            set
            {
                writeUpdateModeToDisk(value);
            }
        }

        public OzConf_AutoUpdate() : base(ConfigID)
        {
        }

        public override string ToString()
        {
            return UpdateMode.ToString();
        }

        public enum OzUpdateMode
        {
            [OzA_NiceTypeName("Download only")]
            DownloadOnly,
            [OzA_NiceTypeName("Download and install")]
            DownloadAndInstall
        }

        private OzUpdateMode loadUpdateModeFromDisk()
        {
            var path = getConfSavePath();
            if (!File.Exists(path))
            {
                writeUpdateModeToDisk(OzUpdateMode.DownloadAndInstall);
                return OzUpdateMode.DownloadAndInstall;
            }

            // Parsing ignores case, so a file holding downloadonly yields DownloadOnly; text that
            // fails to parse, including the empty string from a failed read, is overwritten with
            // the default.
            if(!Enum.TryParse<OzUpdateMode>(readFile(path), true, out var updateMode))
            {
                writeUpdateModeToDisk(OzUpdateMode.DownloadAndInstall);
                return OzUpdateMode.DownloadAndInstall;
            }

            return updateMode;
        }

        private void writeUpdateModeToDisk(OzUpdateMode updateMode)
        {
            try
            {
                var path = getConfSavePath();
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(path));
                // Stored as the enum name, such as DownloadOnly, which is the form the loader
                // parses back.
                var content = updateMode.ToString();
                File.WriteAllText(path, content);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// The file sits at DataDirShared/VeldaFen/update_config with no extension.
        /// </summary>
        private string getConfSavePath()
        {
            return Path.Combine(ZenbeNex.DataDirShared, "VeldaFen", "update_config");
        }

        private string readFile(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch(Exception)
            {
                return "";
            }
        }
    }
}
