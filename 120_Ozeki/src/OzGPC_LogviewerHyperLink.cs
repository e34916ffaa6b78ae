/*
 * Provides a download link for a log source. Clicking it writes the source's cached log messages
 * into a text file in the Logs folder under the data directory, and the link's href points to
 * /Logs/ plus the same file name. The static constructor fixes that folder and a name prefix built
 * from the brand and product names, and creates the folder. ChangeLogSource derives the file name
 * from the prefix and the source name, so the written file and the href always match.
 */
using System;
using Elements = Ozeki;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_LogviewerHyperLink is the download button for primerLogfile in the OzGPC_Logviewer class.
    /// </summary>
    public class OzGPC_LogviewerHyperLink : OzGPC_Hyperlink
    {
        string _fileName;

        static readonly string Folder;
        static readonly string Dir;

        OzLogSource _logSource;
        static OzGPC_LogviewerHyperLink()
        {
            Folder = Path.Combine(ZenbeNex.DataDir, "Logs");
            Dir = Labeling.BrandName + "_" + Labeling.ProductName;
            Directory.CreateDirectory(Folder);
        }
        public void ChangeLogSource(OzLogSource logSource, bool isRefresh = false)
        {
            _logSource = logSource;

            string trackerIndex = Dir;
            if (_logSource != null)
            {
                // For example, a source named "Main #1" becomes "Main_1" and gives
                // prefix_Main_1_Log.txt; a null source gives prefix_Log.txt.
                trackerIndex += "_" + _logSource.Name.Replace(' ', '_').Replace("#", string.Empty);
            }
            _fileName = trackerIndex + "_Log.txt";
            base.Href = "/Logs/" + _fileName;

            // Refresh is optional, so the constructor can call this before the link is shown.
            if (isRefresh)
            {
                this.Refresh();
            }
        }
        public OzGPC_LogviewerHyperLink(OzLogSource logSource, string caption)
            : base(string.Empty, caption)
        {
            ChangeLogSource(logSource);
            this.Download = true;
            base.CSS.Box.MarginTop = "auto";
            base.CSS.Box.MarginBottom = "auto";
            base.CSS.Color.ColorStr = "#494949";
            base.CSS.Box.MarginLeft = "8px";
            this.CSSUpdate();

            this.JS.Script.InitScript(Elements.OzScriptType.OnClick);
        }

        /// <summary>
        /// The file is overwritten on each click, because StreamWriter opened on a path replaces
        /// existing content. Any exception is swallowed, and OzEventPropagation.Kill is returned in
        /// every case, with or without a cache consumer.
        /// </summary>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            try
            {
                OzLogConsumer logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(_logSource);
                if (logConsumer == null)
                {
                    return OzEventPropagation.Kill;
                }

                var logmessages = logConsumer.GetLogCacheCopy();

                using (var outputFile = new StreamWriter(Path.Combine(Folder, _fileName)))
                {
                    foreach (var l in logmessages)
                    {
                        outputFile.Write(l + System.Environment.NewLine);
                    }
                }
            }
            catch { }

            return OzEventPropagation.Kill;
        }
    }
}
