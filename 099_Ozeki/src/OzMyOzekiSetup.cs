/*
 * Prepares a fresh install of the PHP web services. Install stores the web root, creates a config
 * folder under it, points ConfigDir and DataDir at the "My/c" and "My/d" folders under
 * ZenbeNex.DataDir, builds the data folder tree, writes the PHP config files and registers the
 * admin user. The steps run in a fixed order and stop at the first one that returns false, passing
 * its message out through errorMessage. All state lives in the static path fields, so each step
 * relies on values set by the steps before it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using TimeZoneConverter;

using Ozeki;

namespace Ozeki {
    public class OzMyOzekiSetup {

        /// <summary>
        /// Static so every step, and the user creator they configure, see the same paths. Install
        /// sets WWWRoot, and ConfigDir is set twice: first to the web-root config folder, then to
        /// the data config folder. DataDir and RegDir are set by later steps.
        /// </summary>
        public static string WWWRoot;
        public static string RegDir;
        public static string ConfigDir;
        public static string DataDir;

        /// <summary>
        /// The order matters. dirs.php is written into the web-root folder made by the first step.
        /// The data folders need the DataDir set by the second step, and the config files go into
        /// that step's ConfigDir. The admin step needs RegDir and reads back admin.php and
        /// config.php.
        /// </summary>
        public static bool Install(string wwwRoot, out string errorMessage) {
            WWWRoot = wwwRoot;

            if (!createDefaultConfigDir(out errorMessage)) return false;
            if (!createConfigFileDirs(out errorMessage)) return false;
            if (!createDefaultDataDirs(out errorMessage)) return false;
            if (!createDefaultConfigFiles(out errorMessage)) return false;
            if (!createAdminUser(out errorMessage)) return false;

            errorMessage = null;
            return true;
        }

        // Create admin user
        private static bool createAdminUser(out string errorMessage) {
            // The admin must already be known to the connection manager under this exact address,
            // which is also the $adminuser written to admin.php.
            OzUser admin = OzConnectionManager.Instance.FindItem("admin@localhost") as OzUser;
            if (admin == null) {
                errorMessage = "Cold not find admin user";
                return false;
            }
            
            // An empty password is filled in before creation because CreateMyOzekiUser rejects
            // passwords shorter than four characters.
            if (string.IsNullOrEmpty(admin.PasswordPlain)) 
                admin.PasswordPlain = "admin";

            // The creator is a singleton with its own path properties, so these static paths are
            // copied into it before the call.
            OzMyOzekiUserCreator.Instance.RegDir = RegDir;
            OzMyOzekiUserCreator.Instance.DataDir = DataDir;
            OzMyOzekiUserCreator.Instance.ConfigDir = ConfigDir;
            OzMyOzekiUserCreator.Instance.CreateMyOzekiUser(admin, out errorMessage);

            return true;
        }

        // Create default config files
        private static bool createDefaultConfigFiles(out string errorMessage) {
            if (!createConfig_config_php(out errorMessage)) return false;
            if (!createConfig_services_php(out errorMessage)) return false;
            if (!createConfig_admin_php(out errorMessage)) return false;
            return true;
        }
        /// <summary>
        /// Its $adminuser value is read back by the user creator to decide whose public key
        /// receives each new user's shared key copy.
        /// </summary>
        private static bool createConfig_admin_php(out string errorMessage) {
            string adminConfig = @"<?php
//Admin user
$adminuser=""admin@localhost"";
$adminuserid=md5(""admin@localhost"");

//Decisionmakers
$adminstaff[] = [];
//$adminstaff[] = ""d0eafbf473d60808db0a36d53b251b10"";

//Developers
$developerstaff[] = [];
//$developerstaff[] = ""d0eafbf473d60808db0a36d53b251b10"";

//Employees
$staff[] = [];
//$staff[] = ""d0eafbf473d60808db0a36d53b251b10"";

//Test accounts
$testuserstaff = [];
//$testuserstaff[] = ""694a34bddf1f47c91e9cc3e7daa96ae2""; //test1@testmail.example

//$testusers[0][""email""] = ""test1@testmail.example"";
?>";

            if (!ZenbeNex.SaveFile(Path.Combine(ConfigDir, "admin.php"), adminConfig, out errorMessage, Encoding.ASCII))
                return false;

            return true;
        }
        private static bool createConfig_config_php(out string errorMessage) {
            // A new key string is generated on each call and written as $siteid, which the user
            // creator later reads from config.php to encrypt each user's public details.
            string siteAESKey = OzAES.GenerateSymmetricKeyString(32);

            string siteurl = OzFeatureWebserver.GetGuiURL() + "/ozeki";

            string timezone = getTimeZone();

            // Backslashes become forward slashes so the path can sit in a double-quoted PHP string
            // without escape sequences. For example, C:\www\ozeki\sys\setup\openssl.cnf is written
            // as C:/www/ozeki/sys/setup/openssl.cnf.
            string openSslConf = Path.Combine(WWWRoot, "ozeki", "sys", "setup", "openssl.cnf");
            openSslConf = openSslConf.Replace("\\", "/");

            string fileContent = @$"<?php
//**************************************************************
// Service url
//**************************************************************
$sitetitle = ""Ozeki Web Services"";
$siteemail = ""admin@localhost"";
$siteid = ""{siteAESKey}"";
$siteurl = ""{siteurl}"";
$siteprefix = ""/ozeki/"";
$usehttps = true;

//**************************************************************
// Developer mode
//**************************************************************
$debug = false;
$debuglogin = false;
$debugtime = false;
$debugredirects=false;

//**************************************************************
// Authentication
//**************************************************************
$auth_allowregistration = true;
$auth_provider = ""default"";

//**************************************************************
// Time zone
//**************************************************************
$timezone = ""{timezone}"";

//**************************************************************
// Open SSL settings
//**************************************************************
$opensslconf = ""{openSslConf}"";
?>";

            if (!ZenbeNex.SaveFile(Path.Combine(ConfigDir, "config.php"), fileContent, out errorMessage, Encoding.ASCII))
                return false;
            return true;
        }
        private static string getTimeZone() {
            // Windows time zone ids, for example "W. Europe Standard Time", are turned into IANA
            // names such as "Europe/Berlin", because PHP expects IANA ids; a system that names its
            // zones by IANA id (Linux: "Etc/UTC") gives its own.
            return TimeZoneInfo.Local.HasIanaId ? TimeZoneInfo.Local.Id : TZConvert.WindowsToIana(TimeZoneInfo.Local.Id);
        }

        private static bool createConfig_services_php(out string errorMessage) {
            // The verbatim string is not interpolated, so $servicesdir reaches the file as is and
            // PHP expands it inside the double quotes. The user creator's subscription methods
            // match lines of this same form.
            string fileContent = @"<?php
//***************************************************
//Load services
//***************************************************
include_once(""$servicesdir/admin/_include.php"");
include_once(""$servicesdir/profile/_include.php"");
include_once(""$servicesdir/chat/_include.php"");
?>";

            if (!ZenbeNex.SaveFile(Path.Combine(ConfigDir, "services.php"), fileContent, out errorMessage, Encoding.ASCII))
                return false;

            return true;
        }

        // Create directories
        private static bool createDefaultConfigDir(out string errorMessage) {
            // An existing folder counts as success, so running Install again does not stop here.
            ConfigDir = Path.Combine(WWWRoot, "ozekiconfig");

            if (Directory.Exists(ConfigDir)) {
                errorMessage = null;
                return true;
            }

            return ZenbeNex.CreateDirIfNe(ConfigDir, out errorMessage);
        }
        private static bool createConfigFileDirs(out string errorMessage) {
            // From here on ConfigDir is the data config folder, so all later config files go under
            // My/c; only dirs.php is written to both places.
            ConfigDir = Path.Combine(ZenbeNex.DataDir, "My", "c");
            DataDir = Path.Combine(ZenbeNex.DataDir, "My", "d");

            // For example, the path C:\Data\My\c is written into PHP as C:\\Data\\My\\c.
            string cdir = escapePhpString(ConfigDir);
            string ddir = escapePhpString(DataDir);

            string fileContent = $@"<?php
//***************************************************
// Directories
//***************************************************
$configdir = ""{cdir}"";
$datadir = ""{ddir}"";
?>";

            if (!ZenbeNex.SaveFile(Path.Combine(WWWRoot, "ozekiconfig", "dirs.php"), fileContent, out errorMessage, Encoding.ASCII))
                return false;

            if (!ZenbeNex.CreateDirIfNe(ConfigDir, out errorMessage))
                return false;

            if (!ZenbeNex.SaveFile(Path.Combine(ConfigDir, "dirs.php"), fileContent, out errorMessage, Encoding.ASCII))
                return false;

            return true;
        }
        private static bool createDefaultDataDirs(out string errorMessage) {

            // Each folder is created only when missing, and parents come before children, as with
            // sessions before sessions/browser and sessions/ip. Because of the short-circuit,
            // errorMessage is set here only when a creation is attempted.
            if (!Directory.Exists(DataDir) && !ZenbeNex.CreateDirIfNe(DataDir, out errorMessage))
                    return false;
            
            string logDir = Path.Combine(DataDir, "logs");
            if (!Directory.Exists(logDir) && !ZenbeNex.CreateDirIfNe(logDir, out errorMessage))
                return false;

            // Kept in a static field because createAdminUser passes it to the user creator as the
            // parent of each user's folder.
            RegDir = Path.Combine(DataDir, "registrations");
            if (!Directory.Exists(RegDir) && !ZenbeNex.CreateDirIfNe(RegDir, out errorMessage))
                return false;

            string servicedir = Path.Combine(DataDir, "services");
            if (!Directory.Exists(servicedir) && !ZenbeNex.CreateDirIfNe(servicedir, out errorMessage))
                return false;

            string sessionsdir = Path.Combine(DataDir, "sessions");
            if (!Directory.Exists(sessionsdir) && !ZenbeNex.CreateDirIfNe(sessionsdir, out errorMessage))
                return false;

            string brsessionsdir = Path.Combine(DataDir, "sessions", "browser");
            if (!Directory.Exists(brsessionsdir) && !ZenbeNex.CreateDirIfNe(brsessionsdir, out errorMessage))
                return false;

            string ipsessionsdir = Path.Combine(DataDir, "sessions", "ip");
            if (!Directory.Exists(ipsessionsdir) && !ZenbeNex.CreateDirIfNe(ipsessionsdir, out errorMessage))
                return false;

            string tmpdir = Path.Combine(DataDir, "tmp");
            if (!Directory.Exists(tmpdir) && !ZenbeNex.CreateDirIfNe(tmpdir, out errorMessage))
                return false;

            errorMessage = null;
            return true;
        }

        // Config
        public static bool CreateConfig_workspace(string workspacename, string workspaceuserid, string workspaceusername, string workspaceuseremail, out string errorMessage) {
            // Each value is escaped so that quotes, backslashes or a dollar sign in a name cannot
            // end the PHP string or be read as a PHP variable.
            string fileContent = @$"<?php
//**************************************************************
// Workspace
//**************************************************************
$workspacename = ""{escapePhpString(workspacename)}"";
$workspaceownerid = ""{escapePhpString(workspaceuserid)}"";
$workspaceownername = ""{escapePhpString(workspaceusername)}"";
$workspaceowneremail = ""{escapePhpString(workspaceuseremail)}"";

?>";

            // Uses the same default as createConfigFileDirs, so this works in a process where
            // Install has not run.
            if (ConfigDir == null)
                ConfigDir = Path.Combine(ZenbeNex.DataDir, "My", "c");

            if (!ZenbeNex.SaveFile(Path.Combine(ConfigDir, "workspace.php"), fileContent, out errorMessage, Encoding.ASCII)) 
                return false;

            return true;
        }
        /// <summary>
        /// Backslashes are doubled first so the ones added for quotes and dollars are not doubled
        /// again. For example, a"b$c becomes a\"b\$c. A null input is returned as null.
        /// </summary>
        private static string escapePhpString(string value) {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$");
        }

    }
}
