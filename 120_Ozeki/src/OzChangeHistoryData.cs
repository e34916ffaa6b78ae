/*
 * Holds one build's release record (name, version, upload time, installer and update file entries)
 * as a data contract, and turns the HTML-style changelog text into a list of entries. Setting
 * ChangeLogRaw runs ParseChangeLog, whether the value comes from code or from deserialization, and
 * ParseChangeLog fills ChangeLog. ChangeLog carries no DataMember, so it is never written out and
 * exists only as the parsed view of the raw text. OzFileInfo pairs a path string with a size
 * string for the installer and update entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Serialized changelog data
    /// </summary>
    [DataContract]
    public class OzChangeHistoryData
    {
        /// <summary>
        /// Name of build
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(Name = "Version")]
        public string Version { get; set; }
        /// <summary>
        /// Publish date
        /// </summary>
        [DataMember(Name = "UploadTime")]
        public string UploadTime { get; set; }
        private string _changeLogRaw;
        /// <summary>
        /// Aggregated string of changelog
        /// </summary>
        [DataMember(Name = "ChangeLog")]
        public string ChangeLogRaw
        {
            get
            {
                return _changeLogRaw;
            }
            set
            {
                _changeLogRaw = value;
                // A null or empty value is stored as the raw text but leaves ChangeLog as it was,
                // so a list parsed earlier survives.
                if (string.IsNullOrEmpty(_changeLogRaw))
                    return;

                this.ParseChangeLog();
            }
        }

        private void ParseChangeLog()
        {
            if (ChangeLog == null)
            {
                ChangeLog = new List<string>();
            }
            else
            {
                // Clearing also empties any list a caller still holds from an earlier parse,
                // because ChangeLog is then replaced by a new list below.
                ChangeLog.Clear();
            }
            string rawChangeLog = ChangeLogRaw;
            string empty = string.Empty;
            // Removes CRLF pairs, tabs and the list and rule tags, then splits on each opening
            // item tag with empty pieces dropped; for example '<ul><li>A</li><li>B</li></ul>'
            // becomes the entries 'A' and 'B'.
            string[] rawLines = rawChangeLog
                .Replace("\r\n", empty)
                .Replace("\t", empty)
                .Replace("<ol>", empty)
                .Replace("</ol>", empty)
                .Replace("<ul>", empty)
                .Replace("</ul>", empty)
                .Replace("</li>", empty)
                .Replace("<hr>", empty)
                .Split(new string[] { "<li>" }, System.StringSplitOptions.RemoveEmptyEntries);
            ChangeLog = rawLines.ToList<string>();
        }

        /// <summary>
        /// Changelog as new line devided lines
        /// </summary>
        public List<string> ChangeLog { get; set; }


        /// <summary>
        /// Installer files: path;size
        /// </summary>
        [DataMember(Name = "Installer")]
        public OzFileInfo InstallerPath { get; set; }

        /// <summary>
        /// Update files: path;size
        /// </summary>
        [DataMember(Name = "Update")]
        public OzFileInfo UpdatePath { get; set; }        
    }

    [DataContract]
    public class OzFileInfo
    {
        [DataMember(Name = "FilePath")]
        public string Path { get; set; }

        [DataMember(Name = "FileSize")]
        public string Size { get; set; }

        public override string ToString()
        {
            // Both parts empty gives null; otherwise the two are joined by a space, so Path
            // 'a.zip' with Size '1024' yields 'a.zip 1024', and a missing Size leaves a trailing
            // space.
            if (string.IsNullOrEmpty(Path) && string.IsNullOrEmpty(Size))
                return null;

            return Path + " " + Size;
        }
    }
}
