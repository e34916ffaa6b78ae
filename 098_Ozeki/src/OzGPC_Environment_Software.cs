/*
 * Shows software and web server details from a static list of section/key/value rows shared by all
 * instances. UpdateEnvironmentDetails adds or overwrites rows and stamps the shared LastUpdated
 * tick. In IndexB, each instance compares that stamp with its own lastDownloaded. When they
 * differ, it loads its built-in details once and rebuilds its table.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Environment_Software : OzGPC_Environment_HSBase
    {
        private static long LastUpdated = 0;
        private long lastDownloaded;

        private static List<string[]> EnvironmentDetails;
        private bool detailsLoaded;

        public static void UpdateEnvironmentDetails(string section, string key, string value)
        {
            // A row with any empty part is not stored. A matching section and key overwrites the
            // value in place, so the row keeps its position.
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return;
            }

            if (EnvironmentDetails == null)
            {
                EnvironmentDetails = new List<string[]>();
            }

            lock (EnvironmentDetails)
            {
                LastUpdated = Environment.TickCount;
                foreach (var item in EnvironmentDetails)
                {
                    if (item[0] == section && item[1] == key)
                    {
                        item[2] = value;
                        return;
                    }
                }
                var list = new string[] { section, key, value };
                EnvironmentDetails.Add(list);
            }
        }

        public OzGPC_Environment_Software() : base()
        {
            // This is set to the current tick while LastUpdated starts at 0, so the first IndexB
            // normally finds a difference and builds the table.
            lastDownloaded = Environment.TickCount;
            this.Add(_table);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            if (LastUpdated != lastDownloaded)
            {             
                updateDetails();
                refreshTable();
            }
            lastDownloaded = LastUpdated;
            base.IndexB(r);
        }

        private void updateDetails()
        {
            if (detailsLoaded)
                return;
            detailsLoaded = true;

            UpdateEnvironmentDetails("Environment", "Operating System", CyneTraWindows.OsVersion);
            DateTime installationDate = CyneTraWindows.GetWindowsInstallationDateTime();
            if (installationDate != DateTime.MinValue)
            {
                UpdateEnvironmentDetails("Environment", "Installation Date", installationDate.ToString("yyyy/MM/dd HH/mm"));
            }
            UpdateEnvironmentDetails("Environment", ".NET version", Environment.Version.ToString());

            var webServerConfig = OzConfigManager.Instance.Select<OzConf_WebServer>("Webserver config", out _);

            UpdateEnvironmentDetails("Webserver", "Protocol", "https");
            UpdateEnvironmentDetails("Webserver", "Http Port", webServerConfig.Port.ToString());
            // The web socket port is the HTTP port plus one; for example, 8080 gives 8081.
            UpdateEnvironmentDetails("Webserver", "Web Socket Port", (webServerConfig.Port + 1).ToString());
        }

        private void refreshTable()
        {
            lock (EnvironmentDetails)
            {
                _table.Clear();
                // A header row is added whenever a row's section differs from the previous row's,
                // so rows are grouped by runs: Environment, Environment, Webserver gives two
                // headers.
                string lastSection = "";
                // The stamp is renewed here, and IndexB then copies it into lastDownloaded, so
                // this instance skips rebuilding until the next update.
                LastUpdated = Environment.TickCount;

                foreach (var row in EnvironmentDetails)
                {
                    if (lastSection != row[0])
                    {
                        lastSection = row[0];
                        _table.AddRow(GetHeaderRow(lastSection));
                    }
                    TryAddRow(row[1], row[2]);
                }
            }
            _table.Refresh();
        }
    }
}
