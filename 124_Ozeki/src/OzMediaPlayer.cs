/*
 * Finds the Windows applications registered to open a file extension and caches them as
 * OzMediaPlayerItem objects. GetMediaPlayersByExtension normalises the extension and, on a cache
 * miss, reads progids from HKEY_CLASSES_ROOT: the default handler first, then the Open With list.
 * Progids starting with appx become UWP items keyed by AppUserModelID; the rest become desktop
 * items keyed by executable file name. Two dictionaries share one lock. One caches the list per
 * extension, the other maps each app id to one shared item, so GetMediaPlayerByAppId only finds
 * apps seen in an earlier extension lookup. Registry and parsing failures skip that progid rather
 * than throw.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public static class OzMediaPlayer
    {
        // --- Const:

        public const string APP_ID_DEFAULT = "default";
        public const string APP_ID_MSPAINT = "mspaint";
        public const string APP_ID_VLC_MEDIA_PLAYER = "vlc";


        // --- Constants for registry operations

        const string SUBKEY_PATH_APP_PATHS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";


        // --- Static Fields:

        static readonly object _sync = new object();

        /// <summary>
        /// Maps the lower-case ".ext" form to its detected players. An extension with no players is
        /// cached as an empty list, so the registry is read once per extension.
        /// </summary>
        static Dictionary<string, List<OzMediaPlayerItem>> _mediaPlayersByExt = new Dictionary<string, List<OzMediaPlayerItem>>();
        /// <summary>
        /// App id to item. The first item seen for an id is kept, and later extension lookups reuse
        /// that instance.
        /// </summary>
        static Dictionary<string, OzMediaPlayerItem> _mediaPlayerByAppId = new Dictionary<string, OzMediaPlayerItem>();


        // --- Static API

        public static OzMediaPlayerItem GetMediaPlayerByAppId(string appId)
        {
            // A null appId throws ArgumentNullException from TryGetValue rather than returning
            // null.
            lock (_sync)
            {
                OzMediaPlayerItem item;
                if (_mediaPlayerByAppId.TryGetValue(appId, out item))
                    return item;

                return null;
            }
        }

        static string GetMsPaintPath()
        {
            // A bare file name, not looked up in App Paths the way GetVLCMediaPlayerPath is.
            return "mspaint.exe";
        }

        static string GetVLCMediaPlayerPath()
        {
            return GetPathForExe("vlc.exe");
        }

        static string GetPathForExe(string fileName)
        {
            try
            {
                // Reads the unnamed default value of HKLM App Paths\<fileName>, which holds the
                // executable's full path; a missing key or any exception yields an empty string.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}", SUBKEY_PATH_APP_PATHS, fileName));

                if (rk == null)
                    return "";

                string pathToExe = (string)rk.GetValue("");
                rk.Close();

                return pathToExe;
            }
            catch
            {
                return "";
            }
        }

        public static List<OzMediaPlayerItem> GetMediaPlayersByExtension(string extension)
        {
            // A null extension throws here. "MP4", ".mp4" and "..Mp4" all become ".mp4", the key
            // used both for the cache and for the HKEY_CLASSES_ROOT lookups.
            string extLower = "." + extension.ToLowerInvariant().TrimStart('.');
            lock (_sync)
            {
                List<OzMediaPlayerItem> items;

                // A copy is returned so callers cannot change the cached list.
                if (_mediaPlayersByExt.TryGetValue(extLower, out items))
                    return new List<OzMediaPlayerItem>(items);

                // registering applications
                items = detectMediaPlayers(extLower);

                // Detection runs inside the lock, which also covers the helpers' unlocked reads of
                // _mediaPlayerByAppId.
                _mediaPlayersByExt.Add(extLower, items);

                // refreshing dictionary for applications
                foreach (OzMediaPlayerItem res in items)
                {
                    string appId = res.AppId;

                    // Two progids pointing at the same executable both become items in one pass,
                    // because the id map is filled only afterwards. The list keeps both, but only
                    // the first is registered.
                    if (!_mediaPlayerByAppId.ContainsKey(appId))
                        _mediaPlayerByAppId.Add(appId, res);
                }

                return new List<OzMediaPlayerItem>(items);
            }
        }

        static List<OzMediaPlayerItem> detectMediaPlayers(string extension)
        {
            List<OzMediaPlayerItem> items = new List<OzMediaPlayerItem>();

            // Distinct drops a progid listed both as default and under OpenWithProgids, so it is
            // resolved only once.
            List<string> progidsDistinct = readProgids(extension).Distinct().ToList();
            if (progidsDistinct.Count == 0)
                return items;

            foreach (string progid in progidsDistinct)
            {
                OzMediaPlayerItem player;

                // Progids starting with appx, in any letter case, are resolved through their
                // Application subkey; all others through a shell open command.
                if (progid.ToLowerInvariant().StartsWith("appx"))
                    player = detectMediaPlayerUWP(progid);
                else // desktop app
                    player = detectMediaPlayerDesktop(progid);

                // Progids that cannot be resolved give null and are left out, so the list may be
                // shorter than the progid count, or empty.
                if (player != null)
                    items.Add(player);
            }

            return items;
        }

        static List<string> readProgids(string extension)
        {
            List<string> progids = new List<string>();

            string defaultProgId = readDefaultProgid(extension);

            // An empty default is skipped so only real progids reach detection.
            if (!string.IsNullOrEmpty(defaultProgId))
                progids.Add(defaultProgId); // adding default first

            progids.AddRange(readOpenWithProgids(extension)); // followed by the rest

            return progids;
        }

        static List<string> readOpenWithProgids(string extension)
        {
            List<string> pids = new List<string>();

            string pathToExt = extension + @"\OpenWithProgids";
            using (RegistryKey rkOpenProgids = Registry.ClassesRoot.OpenSubKey(pathToExt, false))
            {
                if (rkOpenProgids == null)
                    return pids; // no content here

                // The progids are the value names of the OpenWithProgids key, not its values.
                pids.AddRange(rkOpenProgids.GetValueNames());
                return pids;
            }
        }

        static string readDefaultProgid(string extension)
        {
            string pathToExt = extension ?? ""; // null is @default@
            using (RegistryKey rkDef = Registry.ClassesRoot.OpenSubKey(pathToExt, false))
            {
                if (rkDef == null)
                    return "";

                string defaultProgid = rkDef.GetValue("") as string;

                if (string.IsNullOrEmpty(defaultProgid))
                    return "";

                return defaultProgid;
            }
        }

        static OzMediaPlayerItem detectMediaPlayerDesktop(string progid)
        {
            try
            {
                string command = readCommandValue(progid);

                if (string.IsNullOrEmpty(command))
                    return null;

                string filePath = getPathFromCommand(command);
                // Commands whose program path does not exist on disk are skipped; this includes
                // paths that still contain unexpanded environment variables.
                if (!File.Exists(filePath))
                    return null;

                // The key is the file name only, matching OzMediaPlayerItemDesktop.AppId, so
                // installs of the same executable in different folders share one id.
                string appId = Path.GetFileName(filePath);

                // lazy initialization
                OzMediaPlayerItem appItem;
                // An already registered item is returned before the version info is read, keeping
                // one instance per id.
                if (_mediaPlayerByAppId.TryGetValue(appId, out appItem))
                    return appItem;

                // filling up fields
                string friendlyName = FileVersionInfo.GetVersionInfo(filePath).FileDescription; // eg. Windows Photo Viewer

                string args = getArgsFromCommand(command);

                // creating instance
                appItem = new OzMediaPlayerItemDesktop(friendlyName, filePath, args);

                return appItem;
            }
            catch (Exception)
            {
                // A command with no double quote at all makes the parsers call Substring with -1.
                // That throws, lands here, and skips the progid.
                return null;
            }
        }

        static string readCommandValue(string progid)
        {
            string commandPath = progid + @"\shell\open\command";
            using (RegistryKey rkCommand = Registry.ClassesRoot.OpenSubKey(commandPath, false))
            {
                if (rkCommand == null)
                    return "";

                string command = rkCommand.GetValue("") as string;

                if (string.IsNullOrEmpty(command))
                    return "";

                return command;
            }
        }

        static string getPathFromCommand(string command)
        {
            // e.g. "C:\Users\Administrator\Desktop\vlc.exe" "%1"
            string cmd = command.Trim();

            bool isQuoted = cmd.StartsWith("\"");

            // For a quoted command the search starts after the opening quote, so it finds the
            // closing one; for an unquoted command it finds the first quote of the arguments.
            int firstDoubleQuote = cmd.IndexOf('"', (isQuoted) ? 1 : 0);

            // Example: for "C:\Apps\player.exe" "%1" the closing quote is at index 19,
            // Substring(0, 19) keeps the opening quote, and the trim leaves C:\Apps\player.exe.
            // For C:\app.exe "%1" the quote is at 11, and the trim removes the trailing space.
            string prgPath = cmd.Substring(0, firstDoubleQuote).Trim(' ', '"');

            return prgPath;
        }

        static string getArgsFromCommand(string command)
        {
            // e.g. "C:\Users\Administrator\Desktop\vlc.exe" "%1"
            string cmd = command.Trim();

            bool isQuoted = cmd.StartsWith("\"");

            int firstDoubleQuote = cmd.IndexOf('"', (isQuoted) ? 1 : 0);

            // Quoted commands start after the closing quote; unquoted ones start at the found
            // quote. Both examples above give "%1", which OzMediaPlayerItemDesktop later replaces
            // with the file path.
            string args = cmd.Substring((isQuoted) ? firstDoubleQuote + 1 : firstDoubleQuote).Trim();

            return args;
        }

        static OzMediaPlayerItem detectMediaPlayerUWP(string progid)
        {
            try
            {
                string appUserModelId = readAppUserModelId(progid);

                if (string.IsNullOrEmpty(appUserModelId))
                    return null;

                // lazy initialization
                OzMediaPlayerItem player;
                // Looked up before ApplicationName, so an already known app skips the resource
                // string lookup.
                if (_mediaPlayerByAppId.TryGetValue(appUserModelId, out player))
                    return player;

                // filling up fields
                string appName = readApplicationName(progid);

                // Without ApplicationName there is no friendly name to resolve, so the progid
                // gives no item even when it has an AppUserModelID.
                if (string.IsNullOrEmpty(appName))
                    return null;

                string friendlyName = OzUWPAppManager.ExtractStringFromPackageNameAndResourceID(appName); // eg. Windows Photo Viewer

                // creating instance
                player = new OzMediaPlayerItemUWP(friendlyName, appUserModelId);
                return player;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string readAppUserModelId(string progid)
        {
            string appIDPath = progid + @"\Application";
            using (RegistryKey rkApp = Registry.ClassesRoot.OpenSubKey(appIDPath, false))
            {
                if (rkApp == null)
                    return "";

                // Both UWP readers use the same Application subkey; this value is the id that
                // OzUWPAppManager.Run later activates.
                string appUserModelID = rkApp.GetValue("AppUserModelID") as string;

                if (string.IsNullOrEmpty(appUserModelID))
                    return "";

                return appUserModelID;
            }
        }

        static string readApplicationName(string progid)
        {
            string appNamePath = progid + @"\Application";
            using (RegistryKey rkApp = Registry.ClassesRoot.OpenSubKey(appNamePath, false))
            {
                if (rkApp == null)
                    return "";

                string appName = rkApp.GetValue("ApplicationName") as string;

                if (string.IsNullOrEmpty(appName))
                    return "";

                return appName;
            }
        }

    }
}
