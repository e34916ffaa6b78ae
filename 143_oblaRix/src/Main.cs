/*
 * Runs as an add-on service of the SMS server host and exchanges SMS message files with a remote
 * server over FTP, FTPS or SFTP. Configuration comes from a web form and is saved to a text file
 * in the host's config directory. It is copied into the fields that every other method reads, and
 * the prefix of _securityMode picks the transport in each dispatcher method. OnInit and OnFormPost
 * validate the connection, prepare the local directories and start a timer. Each tick calls
 * Synchronize, which pushes the local inbox to the server, turns remote outbox files into outgoing
 * messages and pulls the remote sent, failed and delivered directories down. Host callbacks write
 * each received SMS into a local inbox file and move remote files between the sent, failed and
 * delivered directories as delivery reports arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using ozApplicationAPI;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace oblaRix
{
    /// <summary>
    /// Host callbacks (OnInit, OnFormPost, the message events) and the timer handler all read and
    /// write the same instance fields, so a config change made by OnFormPost is seen by the next
    /// timer tick and the next delivery callback.
    /// </summary>
    public class Main : OzApplicationEventsImpl
    {
        #region Fields

        /// <summary>
        /// Form identifier passed to LoadForm and SaveForm and returned under the "formName" key,
        /// so the host knows which form to render with the values.
        /// </summary>
        private string _configFormName = "oblaRix.ConfigForm";

        private string _configDir;
        private string _configFile;
        /// <summary>
        /// One timer for the whole lifetime: its Elapsed handler is attached once in OnInit, and
        /// ScheduleFtpReader and Timer_OnElapsed stop and restart it rather than creating a new
        /// one.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Full path of the saved config file, built in OnInit; OnFormPost saves to this path, so
        /// it depends on OnInit having run first.
        /// </summary>
        private string _configFileName;

        /// <summary>
        /// The list separator of the current culture. (CSV format)
        /// </summary>
        private readonly string _listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        #region Config data fields

        /// <summary>
        /// Selected file format; the switches compare it exactly against Simple, Verbose, List, CSV
        /// and XML, and any other value matches no case.
        /// </summary>
        private string _fileFormat = "Simple";
        /// <summary>
        /// Encoding name as typed in the form; _fileEncoding resolves it to an Encoding object on
        /// every access.
        /// </summary>
        private string _encoding = "Default";
        /// <summary>
        /// Transport selector tested by prefix: values starting with "FTP" (which includes "FTPS")
        /// go through FtpWebRequest, values starting with "SFTP" go through the SSH client, and
        /// FTPS also turns on SSL.
        /// </summary>
        private string _securityMode = "FTP";

        /// <summary>
        /// Used property to set reading and writing period. 
        /// The length of the timer interval in seconds.
        /// </summary>
        private int _period = 30;

        /// <summary>
        /// List of the supported extensions.
        /// </summary>
        private string[] _supportedFileFormats = new string[] { "", ".sms", ".sml", ".csv", ".xml" };

        // Used properties for file storing.
        private string _inboxLocal = "";
        /// <summary>
        /// The inbox pair flows from local to remote: SynchronizeInbox uploads local inbox files
        /// into this directory and deletes remote names that are left over after matching.
        /// </summary>
        private string _inboxFtp = "";

        /// <summary>
        /// The local outbox path is used only by CheckDirectories; SynchronizeOutbox reads and
        /// processes files from the remote outbox.
        /// </summary>
        private string _outboxLocal = "";
        private string _outboxFtp = "";

        /// <summary>
        /// The sent, failed and delivered pairs flow from remote to local:
        /// SynchronizeSentFailedDelivered downloads new remote files and deletes local files that
        /// are no longer on the server.
        /// </summary>
        private string _sentLocal = "";
        private string _sentFtp = "";

        /// <summary>
        /// The remote failed and delivered directories are filled by the delivery callbacks, which
        /// rename files out of the remote sent directory.
        /// </summary>
        private string _failedLocal = "";
        private string _failedFtp = "";

        private string _deliveredLocal = "";
        private string _deliveredFtp = "";

        /// <summary>
        /// The rotate file formats.
        /// </summary>
        private readonly string[] _rotateFormats = new string[] { ".sml", ".csv", ".xml" };
        /// <summary>
        /// The max file size. (5Mb)
        /// </summary>
        private readonly int _maxFileSize = 5242880;
        /// <summary>
        /// The file counter for sml files. (List format)
        /// </summary>
        private int _fileCounterSml = 1;
        /// <summary>
        /// The file counter for csv files. (CSV format)
        /// </summary>
        private int _fileCounterCsv = 1;
        /// <summary>
        /// The file counter for xml files. (XML format)
        /// </summary>
        private int _fileCounterXml = 1;

        // Connection data.
        private string _ftpAddress = "";
        /// <summary>
        /// Kept as a string from the form; CheckConnectionDetails requires it to parse as an int,
        /// and every SftpClient construction parses it again with int.Parse.
        /// </summary>
        private string _ftpPort = "";
        private string _ftpUsername = "";
        private string _ftpPassword = "";
        /// <summary>
        /// Client certificate file and its optional password, read only by GetCertificate when FTPS
        /// is selected and _useCert is on.
        /// </summary>
        private string _certPath = "";
        private string _certPassword = "";

        #endregion Config data fields

        #region Helper fields

        /// <summary>
        /// The SFTP client for connection.
        /// </summary>
        private SftpClient _sftpClient;

        /// <summary>
        /// Result of the last CheckConnectionDetails run; when true, OnInit returns before
        /// scheduling and OnFormPost stops the timer instead of rescheduling.
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// Checkbox state, stored in the form as "on" or "off" through Bool2String and String2Bool.
        /// </summary>
        private bool _useCert;

        /// <summary>
        /// The encoding of the message files, based on the configured encoding name.
        /// </summary>
        private Encoding _fileEncoding
        {
            // Names are compared lower-cased, so "UTF8" and "utf8" both give UTF-8; "utf16" maps
            // to Encoding.Unicode, the little-endian UTF-16 encoding.
            get
            {
                if (_encoding.ToLowerInvariant() == "default")
                {
                    return Encoding.Default;
                }
                if (_encoding.ToLowerInvariant() == "utf7")
                {
                    return Encoding.UTF7;
                }
                if (_encoding.ToLowerInvariant() == "utf8")
                {
                    return Encoding.UTF8;
                }
                if (_encoding.ToLowerInvariant() == "utf32")
                {
                    return Encoding.UTF32;
                }
                if (_encoding.ToLowerInvariant() == "utf16")
                {
                    return Encoding.Unicode;
                }
                if (_encoding.ToLowerInvariant() == "ascii")
                {
                    return Encoding.ASCII;
                }
                // Any other name goes to Encoding.GetEncoding; an unknown name throws there, is
                // logged and falls back to Encoding.Default, so the getter itself does not throw.
                try
                {
                    return Encoding.GetEncoding(_encoding);
                }
                catch (Exception ex)
                {
                    Log(string.Format("Exception @ FileEncoding: {0} Using 'Default'", ex.Message));
                    return Encoding.Default;
                }
            }
        }

        #endregion Helper fields

        #endregion Fields

        #region ozeki methods

        /// <summary>
        /// Host start-up entry point. The certificate callback and config are set up before
        /// CheckConnectionDetails. The timer handler is attached before the error check, so a later
        /// successful OnFormPost can start the same timer without attaching it again.
        /// </summary>
        public override void OnInit()
        {
            // Overwrite the certificate validation
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidation;

            //Get config data to variables
            _configDir = SmsServer.GetConfigDir();
            // The config file name is fixed. While the file does not exist, all fields keep their
            // defaults, including an empty address and port, so CheckConnectionDetails reports an
            // error and no timer starts until the form is posted.
            _configFileName = _configDir + System.IO.Path.DirectorySeparatorChar + "ftptosmsextended.txt";
            FileInfo configFile = new FileInfo(_configFileName);

            //If config file is exsist, load properties data
            if (configFile.Exists)
            {
                // LoadForm fills the hashtable from the saved file, and SetConfigData then reads
                // it with upper-cased keys.
                SmsServer.LoadForm(_configFormName, _configFileName, out Hashtable hashtable);
                SetConfigData(hashtable);
            }

            // Check connection details
            CheckConnectionDetails();

            // Add this additional service to menu list
            SmsServer.RegisterMenuItem("<b>FTP to SMS Extended</b>", true, true);

            // Setup the timer
            _timer.Elapsed += Timer_OnElapsed;
            // On a failed connection check the SFTP client, counters, directories and timer are
            // all left unset until the next successful form post.
            if (_hasError)
            {
                return;
            }
            // Only builds the client object; the connection itself is opened at the start of each
            // Synchronize run.
            if (_securityMode.StartsWith("SFTP"))
            {
                ConfigureSftpClient();
            }
            // Counters are derived from files already in the local inbox before any new message is
            // written. ScheduleFtpReader comes last because it runs the first synchronization
            // immediately.
            SetFileCounters();
            CheckDirectories();
            ScheduleFtpReader();
        }

        /// <summary>
        /// Save the config data and shows this additional service ConfigForm on the web Gui.
        /// </summary>
        /// <returns>Return the ConfigForm entries in HashTable.</returns>
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            // The menu item text must match the string given to RegisterMenuItem in OnInit
            // exactly, markup included.
            if (menuItemName == "<b>FTP to SMS Extended</b>")
            {
                // Save the config form.
                SmsServer.SaveForm(_configFormName, _configFileName, postData);
                // Use the data.
                SetConfigData(postData);

                // Check connection parameters.
                CheckConnectionDetails();

                // A failed check stops any running timer so no synchronization runs against the
                // new settings; the form is still returned so the user sees the saved values.
                if (_hasError)
                {
                    if (_timer.Enabled)
                    {
                        _timer.Stop();
                    }
                    return GetFormWithSettings();
                }

                // Configure the SFTP cliet
                if (_securityMode.StartsWith("SFTP"))
                {
                    // A new client object replaces the old one on each successful post, so a
                    // changed address, port or credentials apply from the next run.
                    ConfigureSftpClient();
                }
                else
                {
                    // Leaving SFTP mode disposes the old client. It is reached only through SFTP
                    // branches, and selecting SFTP again calls ConfigureSftpClient first.
                    if (_sftpClient != null)
                    {
                        _sftpClient.Dispose();
                    }
                }
                // Directories for the new paths are created before rescheduling, because
                // ScheduleFtpReader runs a synchronization straight away.
                CheckDirectories();
                ScheduleFtpReader();

                // Get the form with new settings,
                return GetFormWithSettings();
            }

            // In this case, we don't need to anything here.
            // This service doesn't have webGUI form except a ConfigForm. 
            // But we have to override this method for set additional service properties.
            return string.Empty;
        }

        /// <summary>
        /// Show the WebGUI ConfigForm. 
        /// Use the other additional service property variables 
        /// as configuration for the form.
        /// </summary>
        public override object OnMenuItemClick(string menuItemName)
        {
            // State the entry point when the user click on the the 
            // "FTP to SMS Extended" menu option in the WebGUI.
            // This service shows the ConfigForm.
            if (menuItemName == "<b>FTP to SMS Extended</b>")
            {
                // The webGUI gets the properties which you are show in the ConfigForm.
                return GetFormWithSettings();
            }

            // In this case, we don't need to anything here.
            // This additional service has only ConfigForm, so we simply return with empty string.
            return string.Empty;
        }

        /// <summary>
        /// Prepares the WebGUI ConfigForm to show in the WebGUI.
        /// </summary>
        /// <returns>Retunr the HashTable that contains the property value entries 
        /// which you are going to show in the WebGUI ConfigForm.
        /// </returns>
        public Hashtable GetFormWithSettings()
        {
            // Get the data.
            Hashtable postreceive = GetConfigData();
            // GetConfigData builds a new table on each call, so adding this key cannot collide
            // with an earlier call.
            postreceive.Add("formName", _configFormName);
            return postreceive;
        }

        /// <summary>
        /// Hide a tab from ConfigForm. (General, ServicePeriod, Advanced or Log)
        /// </summary>
        /// <param name="tabName">Name of the hidable tab.</param>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            // Returning false hides a tab: General and ServicePeriod are hidden, and every other
            // tab name, including unknown ones, stays visible.
            switch (tabName)
            {
                case ("General"):
                    return false;
                case ("ServicePeriod"):
                    return false;
                case ("Logging"):
                    return true;
                case ("Advanced"):
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Describes the service to the host: display name, icon file, long and short description,
        /// group and licence name.
        /// </summary>
        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription()
            {
                ServiceName = "FTP to SMS Extended",
                ServiceIcon80X56 = "user_ftptosms.gif",
                ServiceDescription = "Setup this FTP to SMS Extended service if you have SMS messages on an FTP server. This service synchronize files from a configured FTP server periodically. Uploads the incoming SMS messages, downloads the SMS messages and process its content. You can choose FTP, FTP Over SSL/TLS, and SSH FTP protocols. More information can be found about the file format at the following webpage:  <a href='https://sms-gateway.example/index.php?owpn=2904'>https://sms-gateway.example/index.php?owpn=2904</a>",
                ServiceDescriptionShort = "FTP to SMS Extended",
                ServiceGroup = "Application interfaces",
                LicenceName = "FTP to SMS Extended"
            };
        }

        #endregion ozeki methods

        #region Config methods

        /// <summary>
        /// Collects the values of the oblaRix fields 
        /// and arrange them in a Hash table.
        /// </summary>
        /// <returns>Return the oblaRix config values in a Hash table form.</returns>
        private Hashtable GetConfigData()
        {
            // Keys are the form control names. Every value is a string: the period goes through
            // ToString and the certificate checkbox through Bool2String, so the form receives text
            // values only.
            Hashtable configData = new Hashtable
            {
                    // File format
                    { "cbFileFormat", _fileFormat },

                    // Encoding
                    { "cbEncoding", _encoding },

                    // Period
                    { "tbPeriod", _period.ToString() },
                    
                    // Directory paths
                    { "tbInboxLocal", _inboxLocal },
                    { "tbInboxFtp", _inboxFtp },
                    { "tbOutboxLocal", _outboxLocal },
                    { "tbOutboxFtp", _outboxFtp },
                    { "tbSentLocal", _sentLocal },
                    { "tbSentFtp", _sentFtp },
                    { "tbFailedLocal", _failedLocal },
                    { "tbFailedFtp", _failedFtp },
                    { "tbDeliveredLocal", _deliveredLocal },
                    { "tbDeliveredFtp", _deliveredFtp },

                    // Connection data
                    { "tbFtpAddress", _ftpAddress },
                    { "tbFtpPort", _ftpPort },
                    { "tbFtpUsername", _ftpUsername },
                    { "tbFtpPassword", _ftpPassword },

                    // Security mode
                    { "cbSecurityMode", _securityMode},

                    // SSL
                    { "cbUseCert", Bool2String(_useCert)},
                    { "tbCertPath", _certPath},
                    { "tbCertPassword", _certPassword}
            };

            return configData;
        }

        /// <summary>
        /// Parse the arrived Hash table values and set the variables values.
        /// </summary>
        /// <param name="configData">Config datas Hash table.</param>
        private void SetConfigData(Hashtable configData)
        {
            // Keys are looked up in upper case, so the incoming table must use upper-case keys. A
            // missing key gives null, which GetString turns into an empty string. A missing or
            // non-numeric period falls back to 30 seconds, and the certificate checkbox is true
            // only for the exact value "on".
            _fileFormat = GetString(configData["cbFileFormat".ToUpper()]);
            _encoding = GetString(configData["cbEncoding".ToUpper()]);
            _period = String2Int(GetString(configData["tbPeriod".ToUpper()]), 30);

            _inboxLocal = GetString(configData["tbInboxLocal".ToUpper()]);
            _inboxFtp = GetString(configData["tbInboxFtp".ToUpper()]);
            _outboxLocal = GetString(configData["tbOutboxLocal".ToUpper()]);
            _outboxFtp = GetString(configData["tbOutboxFtp".ToUpper()]);
            _sentLocal = GetString(configData["tbSentLocal".ToUpper()]);
            _sentFtp = GetString(configData["tbSentFtp".ToUpper()]);
            _failedLocal = GetString(configData["tbFailedLocal".ToUpper()]);
            _failedFtp = GetString(configData["tbFailedFtp".ToUpper()]);
            _deliveredLocal = GetString(configData["tbDeliveredLocal".ToUpper()]);
            _deliveredFtp = GetString(configData["tbDeliveredFtp".ToUpper()]);

            _ftpAddress = GetString(configData["tbFtpAddress".ToUpper()]);
            _ftpPort = GetString(configData["tbFtpPort".ToUpper()]);
            _ftpUsername = GetString(configData["tbFtpUsername".ToUpper()]);
            _ftpPassword = GetString(configData["tbFtpPassword".ToUpper()]);

            // Security mode
            _securityMode = GetString(configData["cbSecurityMode".ToUpper()]);

            // SSL
            _useCert = String2Bool(GetString(configData["cbUseCert".ToUpper()]));
            _certPath = GetString(configData["tbCertPath".ToUpper()]);
            _certPassword = GetString(configData["tbCertPassword".ToUpper()]);
        }

        #endregion Config methods

        #region Methods

        #region Timer and ozeki event methods
        /// <summary>
        /// Event raised by the Ozeki SMS Gateway application when it is shutting down.
        /// </summary>
        public override void OnShutdown()
        {
            // Close also disposes the timer, so it is done only at shutdown; a timer that is
            // already disabled is left as it is.
            Log("Shutdown");
            if (_timer != null && _timer.Enabled)
            {
                _timer.Close();
            }
        }

        /// <summary>
        /// Set the periodic timing event to retrive.
        /// </summary>
        private void ScheduleFtpReader()
        {
            try
            {
                // Stopping first lets a form post change the interval of a running timer and
                // restarts the countdown from zero.
                if (_timer != null && _timer.Enabled)
                {
                    _timer.Stop();
                }

                if (_timer != null && _period > 0)
                {
                    // Interval is in milliseconds, so 30 s gives 30000. A very large period
                    // overflows the unchecked int multiplication: 2147484 gives a negative value,
                    // which the Interval setter rejects, and the catch below logs it.
                    _timer.Interval = _period * 1000;
                    _timer.Start();
                    if (_timer.Enabled)
                    {
                        Log(string.Format("FTP download period: {0} sec.", _period));
                        Log(string.Format("FTP Address: {0}", _ftpAddress + ":" + _ftpPort));
                        Log(string.Format("FTP Username: {0}", _ftpUsername));
                        // Runs the first synchronization immediately instead of waiting one full
                        // period; passing _timer as sender makes the check in Timer_OnElapsed
                        // accept the call.
                        Timer_OnElapsed(_timer, null);
                    }
                    else
                    {
                        Log("Timer error.");
                    }
                }
                else
                {
                    // A period of zero or less, including a negative form value, leaves the timer
                    // stopped.
                    Log("Download period is empty.");
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ ScheduleFTPReader(): {0}", ex.Message));
                LogLow(string.Format("StackTrace @ ScheduleFTPReader(): {0}", ex.StackTrace));
            }
        }

        private void Timer_OnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // An Elapsed event raised after a Stop finds the timer disabled and does nothing.
                // The timer is stopped while Synchronize runs so a slow run does not overlap the
                // next tick. It is started again afterwards, so the period counts from the end of
                // a run.
                if (sender == _timer && _timer.Enabled)
                {
                    _timer.Stop();
                    Synchronize();
                    _timer.Start();
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ TimerTick: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ TimerTick: {0}", ex.StackTrace));
                // The Stop above has already run when Synchronize throws, so the timer is
                // restarted here to keep the schedule going.
                if (!_timer.Enabled)
                {
                    _timer.Start();
                }
            }
        }
        #endregion Timer and ozeki event methods

        /// <summary>
        /// As a delegate, overwrite the certificate validation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // Assigned to ServicePointManager in OnInit, this callback applies to every SSL
            // connection in the process, FTPS requests included. It accepts a server certificate
            // only when the platform reports no policy errors.
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        #region Helper methods

        /// <summary>
        /// Checks if an object is a valid can convert to a string without error 
        /// return the string, or return empty string.
        /// </summary>
        /// <param name="obj">Object which you want to check.</param>
        /// <returns>The converted string value if convert was succes or empty string for convert error.</returns>
        private static string GetString(object obj)
        {
            // Anything that is not a string, including null or a boxed number, becomes the empty
            // string.
            return (obj as string) ?? string.Empty;
        }

        /// <summary>
        /// Convert a string to integer type if convert is not success return with default value.
        /// </summary>
        /// <param name="s">The string which you want to convert.</param>
        /// <param name="defaultValue">Default value for error.</param>
        /// <returns>The converted integer value otherwise the default value.</returns>
        private static int String2Int(string s, int defaultValue)
        {
            // int.Parse accepts surrounding whitespace, so " 45 " gives 45. Null, empty,
            // non-numeric or out-of-range text such as "abc" returns defaultValue.
            try
            {
                return int.Parse(GetString(s));

            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Convert a boolean value to "on" or "off" string value.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private static string Bool2String(bool b)
        {
            // Produces the "on"/"off" values that String2Bool reads back.
            if (!b)
            {
                return "off";
            }

            return "on";
        }

        /// <summary>
        /// Convert a string 'on' or 'off' value to boolean.
        /// If the string is 'on, the return value is true, othervise false.
        /// </summary>
        /// <param name="s">The string which you want to convert.</param>
        /// <returns>The converted boolean value.</returns>
        private static bool String2Bool(string s)
        {
            // Exact, case-sensitive match, so "ON" or an empty string give false.
            return s == "on";
        }

        /// <summary>
        /// Check if CanLogMgs and if we can write the message write it.
        /// </summary>
        /// <param name="message">Writable message</param>
        private void Log(string message)
        {
            // Log is gated by the host's message logging switch and LogLow by its communication
            // logging switch. Exception handlers call both, sending the message to one and the
            // stack trace to the other.
            if (SmsServer.CanLogMsgs)
            {
                SmsServer.Log(message);
            }
        }

        /// <summary>
        /// Check if CanLogComm and if we can write the message write it.
        /// </summary>
        /// <param name="message">Writable message</param>
        private void LogLow(string message)
        {
            // Used for stack traces, so they appear only when communication logging is on.
            if (SmsServer.CanLogComm)
            {
                SmsServer.Log(message);
            }
        }

        /// <summary>
        /// Check our directories and create them if they are not exists.
        /// </summary>
        private void CheckDirectories()
        {
            // Each of the five local directories is tried separately, so one bad path is logged
            // without stopping the others; an empty setting makes CreateDirectory throw and is
            // logged the same way.
            string[] path = { _inboxLocal, _outboxLocal, _sentLocal, _failedLocal, _deliveredLocal };
            foreach (var p in path)
            {
                // Try to create directories if it needed.
                try
                {
                    if (!Directory.Exists(p))
                    {
                        Directory.CreateDirectory(p);
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("Exception @ CreateDirectory({0}): {1}", p, ex.Message));
                    LogLow(string.Format("StackTrace @ CreateDirectory({0}): {1}", p, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Set the local inbox directory current file counter to 
        /// avoid the previous file overwrite.
        /// </summary>
        private void SetFileCounters()
        {
            // Specify the directory you want to manipulate.
            var inbox = new DirectoryInfo(_inboxLocal);
            try
            {
                // Only .sml, .csv and .xml files are scanned. FileInfo.Extension keeps its case,
                // so a file ending in ".CSV" is not counted.
                foreach (var fi in inbox.EnumerateFiles().Where(fi => _rotateFormats.Contains(fi.Extension)))
                {
                    // The first 12 characters are dropped as a fixed prefix, and the digits before
                    // the next dot are parsed: "incoming_csv7.csv" becomes "7.csv", giving 7. A
                    // name too short for this throws, and the catch below ends the whole scan.
                    string n = fi.Name.Substring(12);
                    int num;
                    // A non-numeric part, such as "abc" from "incoming_csvabc.csv", is skipped.
                    if (int.TryParse(n.Substring(0, n.IndexOf('.')), out num))
                    {
                        switch (fi.Extension)
                        {
                            case ".sml":
                                // A file equal to the counter moves the counter one past it, and a
                                // larger number jumps the counter to that number. With files 1, 2
                                // and 3 scanned in that order, the csv counter goes 1, 2, 3, 4.
                                // The result depends on the order EnumerateFiles returns.
                                if (num == _fileCounterSml)
                                {
                                    _fileCounterSml++;
                                }
                                else if (num > _fileCounterSml)
                                {
                                    _fileCounterSml = num;
                                }
                                break;
                            case ".csv":
                                if (num == _fileCounterCsv)
                                {
                                    _fileCounterCsv++;
                                }
                                else if (num > _fileCounterCsv)
                                {
                                    _fileCounterCsv = num;
                                }
                                break;
                            case ".xml":
                                if (num == _fileCounterXml)
                                {
                                    _fileCounterXml++;
                                }
                                else if (num > _fileCounterXml)
                                {
                                    _fileCounterXml = num;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan, keeping whatever counter values were reached so
                // far.
                Log(string.Format("Exception @ SetFileCounter: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ SetFileCounter: {0}", ex.StackTrace));
            }
        }

        private void ConfigureSftpClient()
        {
            try
            {
                // Only creates the client. int.Parse throws for a bad port, which is logged and
                // leaves the previous _sftpClient in place; both callers run
                // CheckConnectionDetails first.
                _sftpClient = new SftpClient(_ftpAddress, int.Parse(_ftpPort), _ftpUsername, _ftpPassword);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ SFTPConfigure: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ SFTPConfigure: {0}", ex.StackTrace));
            }
        }

        private void CheckConnectionDetails()
        {
            // Checks run from cheapest to costliest and stop at the first failure: port parse,
            // then address parse, then a real connection. The port is checked first because the
            // SFTP test constructs its client with int.Parse.
            _hasError = false;

            if (!int.TryParse(_ftpPort, out _))
            {
                _hasError = true;
                Log("Error: Invalid port number. Please check the server port number.");
                return;
            }

            // Only a literal IPv4 or IPv6 address passes; a host name sets _hasError.
            if (!IPAddress.TryParse(_ftpAddress, out _))
            {
                _hasError = true;
                Log("Error: Invalid IP address. Please check the server IP address.");
                return;
            }

            if (_securityMode.StartsWith("SFTP"))
            {
                // A separate client opens a test connection; the shared _sftpClient is not touched
                // here.
                SftpClient sftp = new SftpClient(_ftpAddress, int.Parse(_ftpPort), _ftpUsername, _ftpPassword);
                try
                {
                    sftp.Connect();
                }
                catch (Exception)
                {
                    _hasError = true;
                    Log("Error: Cannot connect to the server. Please check the connection settings.");
                    return;
                }
            }
            else
            {
                try
                {
                    string url = "ftp://" + (_ftpAddress + ":" + _ftpPort).Replace("//", "/");
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                    request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                    request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                    request.KeepAlive = false;

                    // FTPS turns on SSL on the same FtpWebRequest, optionally with a client
                    // certificate, in the same way as the transfer methods below.
                    if (_securityMode.StartsWith("FTPS"))
                    {
                        request.EnableSsl = true;
                        if (_useCert)
                        {
                            X509Certificate2 cert = GetCertificate();
                            request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                        }
                    }

                    // Any failure, from bad credentials to a certificate rejected by
                    // CertificateValidation, is reported with the same message; the exception
                    // itself is not logged.
                    request.GetResponse();
                }
                catch (Exception)
                {
                    _hasError = true;
                    Log("Error: Cannot connect to the server. Please check the connection settings.");
                    return;
                }
            }
            // Reached only after every check passed; the empty line separates this entry from
            // earlier log output.
            Log("");
            Log("Connection succesfully established with the server.");
        }

        private X509Certificate2 GetCertificate()
        {
            // A non-blank password is tried first; if loading with it throws, the file is loaded
            // again without a password. Without a password, a failure returns null at once, and so
            // does a failure of the retry.
            bool hasPassword = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(_certPassword) && _certPassword.Length > 0)
                {
                    hasPassword = true;
                    return new X509Certificate2(_certPath, _certPassword);
                }
                return new X509Certificate2(_certPath);
            }
            catch (Exception)
            {
                try
                {
                    return hasPassword ? new X509Certificate2(_certPath) : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private IEnumerable<string> GetFileList(string ftpDirectory)
        {
            var names = new List<string>();
            // Dispatches on the mode prefix; a mode matching neither prefix returns an empty list.
            // Download, Upload, Move, LockFile, UnlockFile, Delete and GetFileSize use the same
            // dispatch pattern.
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                var files = GetFileListWithFtpOrFtps(ftpDirectory);
                names.AddRange(files);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    var files = GetFileListWithSftp(ftpDirectory);
                    names.AddRange(files);
                }
            }
            return names;
        }

        private IEnumerable<string> GetFileListWithFtpOrFtps(string ftpDirectory)
        {
            var url = "ftp://" + (_ftpAddress + ":" + _ftpPort + "/" + ftpDirectory).Replace("//", "/");
            var result = new List<string>();
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                request.KeepAlive = false;

                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                // Uses the FTP name-list command, which answers with one entry per line.
                using (var response = request.GetResponse())
                {
                    using (var sReader = new StreamReader(response.GetResponseStream()))
                    {
                        string name = sReader.ReadLine();

                        // Loop through the directory contents and get the name of the file.
                        while (name != null)
                        {
                            // Some servers answer with paths, so only the text after the last '/'
                            // is kept: "in/a.csv" becomes "a.csv", and a plain "a.csv" stays
                            // unchanged.
                            result.Add(name.Substring(name.LastIndexOf('/') + 1));
                            name = sReader.ReadLine();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the names read so far are returned and the error is only logged, so
                // callers see a failed listing as a short or empty directory.
                Log(string.Format("Exception @ GetFileList({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ GetFileList({0}): {1}", url, ex.StackTrace));
            }
            return result;
        }

        private IEnumerable<string> GetFileListWithSftp(string ftpDirectory)
        {
            var result = new List<string>();
            try
            {
                // Needs a connected _sftpClient, which Synchronize provides; sub-directories are
                // listed by name like files.
                var files = _sftpClient.ListDirectory(ftpDirectory);
                foreach (var file in files)
                {
                    // The SFTP listing includes the "." and ".." entries, which are dropped so
                    // they are not treated as message files.
                    if (file.Name != "." && file.Name != "..")
                    {
                        result.Add(file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ GetFileList({0}): {1}", ftpDirectory, ex.Message));
                LogLow(string.Format("StackTrace @ GetFileList({0}): {1}", ftpDirectory, ex.StackTrace));
            }
            return result;
        }

        private string Download(string ftpDirectory, string fileName)
        {
            string content = string.Empty;
            // Callers treat null as a failed transfer. A mode matching neither prefix returns the
            // empty string instead, which callers handle as an empty file.
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                content = DownloadWithFtpOrFtps(ftpDirectory, fileName);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    content = DownloadWithSftp(ftpDirectory, fileName);
                }
            }
            return content;
        }

        private string DownloadWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            // Directory and file are joined with '/' and doubled slashes are collapsed, as in the
            // listing URL.
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirectory + '/' + fileName).Replace("//", "/");
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                request.KeepAlive = false;
                // UseBinary false selects ASCII transfer mode, in which the server may convert
                // line endings during the transfer.
                request.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                // Read the file from the server & write to destination
                var response = (FtpWebResponse)request.GetResponse();
                // The text is decoded with the configured encoding, and the whole file is returned
                // as one string.
                var stream = new StreamReader(response.GetResponseStream(), _fileEncoding);
                return stream.ReadToEnd();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Download({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ Download({0}): {1}", url, ex.StackTrace));
                // Failure is marked with null, not an empty string, so ProcessFile and
                // SynchronizeSentFailedDelivered can leave the file for the next run.
                return null;
            }
        }

        private string DownloadWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                // ReadAllBytes loads the whole file before decoding, so SFTP files are decoded
                // with the same configured encoding as FTP files.
                string sftpfilepath = Path.Combine(ftpDirectory, fileName);
                var content = _sftpClient.ReadAllBytes(sftpfilepath);
                return _fileEncoding.GetString(content);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Download({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
                LogLow(string.Format("StackTrace @ Download({0}): {1}", ftpDirectory + "\"" + fileName, ex.StackTrace));
                return null;
            }
        }

        /// <summary>
        /// Upload errors are logged inside the transport methods and never reach the caller, so
        /// callers cannot tell whether the file arrived.
        /// </summary>
        private void Upload(string ftpDirectory, string fileName, string fileContent)
        {
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                UploadWithFtpOrFtps(ftpDirectory, fileName, fileContent);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    UploadWithSftp(ftpDirectory, fileName, fileContent);
                }
            }
        }

        private void UploadWithFtpOrFtps(string ftpDirPath, string fileName, string fileContent)
        {
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirPath + '/' + fileName).Replace("//", "/");
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
                request.KeepAlive = false;
                request.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                // Copy the contents of the file to the request stream.
                using (var stream = request.GetRequestStream())
                {
                    // Content is encoded with the configured encoding and written in one block.
                    var buffer = _fileEncoding.GetBytes(fileContent);
                    request.ContentLength = buffer.Length;
                    stream.Write(buffer, 0, buffer.Length);
                }

                // Getting the response after the request stream is closed completes the transfer
                // and brings any server error into the catch.
                var response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Upload({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ Upload({0}): {1}", url, ex.StackTrace));
            }
        }

        private void UploadWithSftp(string ftpDirectory, string fileName, string fileContent)
        {
            try
            {
                string filepath = Path.Combine(ftpDirectory, fileName);
                // The encoded bytes are wrapped in a MemoryStream because the SFTP client uploads
                // from a stream.
                var data = new MemoryStream(_fileEncoding.GetBytes(fileContent));
                _sftpClient.UploadFile(data, filepath);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Upload({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
                LogLow(string.Format("StackTrace @ Upload({0}): {1}", ftpDirectory + "\"" + fileName, ex.StackTrace));
            }
        }

        /// <summary>
        /// client lets the delivery callbacks pass their own connected SFTP client; the FTP branch
        /// does not use it.
        /// </summary>
        private void Move(string fromDirectory, string toDirectory, string fileName, SftpClient client = null)
        {
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                MoveWithFtpOrFtps(fromDirectory, toDirectory, fileName);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    MoveWithSftp(fromDirectory, toDirectory, fileName, client);
                }
            }
        }

        private void MoveWithFtpOrFtps(string fromDirectory, string toDirectory, string fileName)
        {
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + fromDirectory + '/' + fileName).Replace("//", "/");
            // Moving is a server-side rename to the same file name in toDirectory, so no content
            // is transferred.
            string name = Path.Combine(toDirectory, fileName);
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.Rename;
                request.KeepAlive = false;
                request.UseBinary = false;
                request.RenameTo = name;
                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }
                var resp = (FtpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Move(From:{0}, To:{1}): {2}", url, name, ex.Message));
                LogLow(string.Format("StackTrace @ Move(From:{0}, To:{1}): {2}", url, name, ex.StackTrace));
            }
        }

        private void MoveWithSftp(string fromDirectory, string toDirectory, string fileName, SftpClient client = null)
        {
            string source = Path.Combine(fromDirectory, fileName);
            string destination = Path.Combine(toDirectory, fileName);
            try
            {
                // The delivery callbacks run outside Synchronize, so they pass a client they
                // connected themselves; without one, the shared client is used.
                if (client != null)
                {
                    client.RenameFile(source, destination);
                }
                else
                {
                    _sftpClient.RenameFile(source, destination);
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Move(From:{0}, To:{1}): {2}", source, destination, ex.Message));
                LogLow(string.Format("StackTrace @ Move(From:{0}, To:{1}): {2}", source, destination, ex.StackTrace));
            }
        }

        /// <summary>
        /// Marks a file as being processed by creating a marker file next to it; UnlockFile removes
        /// the marker using the same naming rule.
        /// </summary>
        private void LockFile(string ftpDirectory, string fileName, string extension)
        {
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                LockFileWithFtpOrFtps(ftpDirectory, fileName, extension);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    LockFileWithSftp(ftpDirectory, fileName, extension);
                }
            }
        }

        private void LockFileWithFtpOrFtps(string ftpDirectory, string fileName, string extension)
        {
            // The FTP marker appends the extension to the full name: "a.csv" with "sending" gives
            // "a.csv.sending".
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirectory + '/' + fileName + '.' + extension).Replace("//", "/");
            try
            {
                var tempFile = (FtpWebRequest)WebRequest.Create(new Uri(url));
                tempFile.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                // An upload request whose request stream is never written, so no content is sent
                // for the marker; the response stream is then read to the end.
                tempFile.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
                tempFile.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    tempFile.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        tempFile.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                // Read the file from the server & write to destination
                var tfResponse = (FtpWebResponse)tempFile.GetResponse();
                using (var tfReader = new StreamReader(tfResponse.GetResponseStream(), _fileEncoding))
                {
                    // Read the contents
                    tfReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ LockFile({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ LockFile({0}): {1}", url, ex.StackTrace));
            }
        }

        private void LockFileWithSftp(string ftpDirectory, string fileName, string extension)
        {
            try
            {
                // The SFTP marker replaces the last extension: "a.csv" becomes "a.sending". A name
                // without a dot, such as a Simple-format recipient, gives LastIndexOf -1, and the
                // marker is just "sending".
                fileName = fileName.Substring(0, fileName.LastIndexOf('.') + 1);
                fileName += extension;
                Upload(ftpDirectory, fileName, "");
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
                LogLow(string.Format("StackTrace @ LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.StackTrace));
            }
        }

        /// <summary>
        /// Must be called with the same directory, name and extension as LockFile so the computed
        /// marker name matches.
        /// </summary>
        private void UnlockFile(string ftpDirectory, string fileName, string extension)
        {
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                UnlockFileWithFtpOrFtps(ftpDirectory, fileName, extension);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    UnlockFileWithSftp(ftpDirectory, fileName, extension);
                }
            }
        }

        private void UnlockFileWithFtpOrFtps(string ftpDirectory, string fileName, string extension)
        {
            // Builds the same "name.extension" marker URL as LockFileWithFtpOrFtps and deletes
            // that file.
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirectory + '/' + fileName + '.' + extension).Replace("//", "/");
            try
            {
                var tempFile = (FtpWebRequest)WebRequest.Create(new Uri(url));
                tempFile.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                tempFile.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
                tempFile.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    tempFile.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        tempFile.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                // Read the file from the server & write to destination
                var tfResponse = (FtpWebResponse)tempFile.GetResponse();
                using (var tfReader = new StreamReader(tfResponse.GetResponseStream(), _fileEncoding))
                {
                    // Read the contents
                    tfReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ UnlockFile({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ UnlockFile({0}): {1}", url, ex.StackTrace));
            }
        }

        private void UnlockFileWithSftp(string ftpDirectory, string fileName, string extension)
        {
            try
            {
                // Same renaming rule as LockFileWithSftp, so unlocking "a.csv" deletes
                // "a.sending".
                fileName = fileName.Substring(0, fileName.LastIndexOf('.') + 1);
                fileName += extension;
                string sftpfilepath = Path.Combine(ftpDirectory, fileName);
                _sftpClient.Delete(sftpfilepath);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
                LogLow(string.Format("StackTrace @ LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.StackTrace));
            }
        }

        /// <summary>
        /// Delete failures are logged in the transport methods and not reported to the caller.
        /// </summary>
        private void Delete(string ftpDirectory, string fileName)
        {
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                DeleteWithFtpOrFtps(ftpDirectory, fileName);
            }
            else
            {
                if (_securityMode.StartsWith("SFTP"))
                {
                    DeleteWithSftp(ftpDirectory, fileName);
                }
            }
        }

        private void DeleteWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirectory + '/' + fileName).Replace("//", "/");
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
                request.KeepAlive = false;
                request.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }
                _ = (FtpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Delete({0}): {1}", url, ex.Message));
                LogLow(string.Format("StackTrace @ Delete({0}): {1}", url, ex.StackTrace));
            }
        }

        private void DeleteWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                string sftpfilepath = Path.Combine(ftpDirectory, fileName);
                _sftpClient.DeleteFile(sftpfilepath);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ Delete({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
                LogLow(string.Format("StackTrace @ Delete({0}): {1}", ftpDirectory + "\"" + fileName, ex.StackTrace));
            }
        }

        /// <summary>
        /// -1 means the size is unknown: the request failed, the file does not exist, or the mode
        /// matches neither prefix. SynchronizeInbox treats -1 as no size difference.
        /// </summary>
        private long GetFileSize(string ftpDirectory, string fileName)
        {
            long result = -1;
            if (_securityMode.StartsWith("FTP") || _securityMode.StartsWith("FTPS"))
            {
                result = GetFileSizeWithFtpOrFtps(ftpDirectory, fileName);
            }
            else if (_securityMode.StartsWith("SFTP"))
            {
                result = GetFileSizeWithSftp(ftpDirectory, fileName);
            }
            return result;
        }

        private long GetFileSizeWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            string url = "ftp://" + (_ftpAddress + ":" + _ftpPort + '/' + ftpDirectory + '/' + fileName).Replace("//", "/");
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.Method = System.Net.WebRequestMethods.Ftp.GetFileSize;
                request.KeepAlive = false;
                request.UseBinary = false;
                if (_securityMode.StartsWith("FTPS"))
                {
                    request.EnableSsl = true;
                    if (_useCert)
                    {
                        X509Certificate2 cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new[] { cert });
                    }
                }

                var response = (FtpWebResponse)request.GetResponse();
                // The server's SIZE reply is exposed as the response's ContentLength.
                return response.ContentLength;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private long GetFileSizeWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                string sftpfilepath = Path.Combine(ftpDirectory, fileName);
                // Reads the file attributes through the shared client, which must be connected.
                var attr = _sftpClient.GetAttributes(sftpfilepath);
                return attr.Size;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// One synchronization run. For SFTP the shared client is connected for the three steps and
        /// disconnected afterwards. If a step throws, the remaining steps and the disconnect are
        /// skipped, and the exception reaches Timer_OnElapsed.
        /// </summary>
        private void Synchronize()
        {
            if (_securityMode.StartsWith("SFTP"))
            {
                _sftpClient.Connect();
            }
            SynchronizeInbox();
            SynchronizeOutbox();
            SynchronizeSentFailedDelivered();
            if (_securityMode.StartsWith("SFTP"))
            {
                _sftpClient.Disconnect();
            }
        }

        /// <summary>
        /// Brings the remote inbox in line with the local one. Local files that are missing on the
        /// server or differ in size are uploaded, and remote names still in the list at the end are
        /// deleted.
        /// </summary>
        private void SynchronizeInbox()
        {
            // The remote name list is copied into a List so names can be removed as they are
            // matched.
            var ftpFilenames = new List<string>(GetFileList(_inboxFtp));
            var localInbox = new DirectoryInfo(_inboxLocal);
            List<FileInfo> localFiles = new List<FileInfo>(localInbox.EnumerateFiles());
            // Only files whose extension is in _supportedFileFormats are synchronized; the empty
            // entry keeps the extensionless Simple-format files named after the sender.
            localFiles.RemoveAll(item => !_supportedFileFormats.Contains(item.Extension));

            foreach (var file in localFiles)
            {
                bool modif = false;
                var fileSize = file.Length;
                // Asked even for files that are not on the server; that request fails, returns -1
                // and counts as no size change. For example, local 120 bytes against remote 100
                // bytes sets modif to true.
                var ftpFileSize = GetFileSize(_inboxFtp, file.Name);
                if (ftpFileSize != -1 && fileSize != ftpFileSize)
                {
                    modif = true;
                }
                // Uploads when the file is missing remotely or its size changed; otherwise the
                // name is removed from the list so the deletion pass below does not delete it.
                if (!ftpFilenames.Contains(file.Name) | modif)
                {
                    // Upload to FTP server
                    try
                    {
                        using (var fs = file.OpenRead())
                        {
                            // The whole file is read into one buffer and decoded with the
                            // configured encoding before uploading.
                            int i = (int)fs.Length;
                            byte[] buffer = new byte[i];
                            fs.Read(buffer, 0, i);

                            string fileName = file.Name;
                            string fileContent = _fileEncoding.GetString(buffer);
                            if (modif)
                            {
                                // A changed file is first deleted on the server and then uploaded
                                // whole.
                                Delete(_inboxFtp, fileName);
                            }
                            Upload(_inboxFtp, fileName, fileContent);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format("Exception @ SynchronizeInboxDirectory({0}): {1}", file, ex.Message));
                        LogLow(string.Format("StackTrace @ SynchronizeInboxDirectory({0}): {1}", file, ex.StackTrace));
                    }
                }
                else ftpFilenames.Remove(file.Name);
            }
            // Every name still in the list is deleted from the remote inbox.
            if (ftpFilenames.Count > 0)
            {
                foreach (var f in ftpFilenames)
                {
                    Delete(_inboxFtp, f);
                }
            }
        }

        /// <summary>
        /// Every remote outbox file that passes the name filter is handed to ProcessFile, which
        /// locks, downloads and sends it.
        /// </summary>
        private void SynchronizeOutbox()
        {
            var outboxFiles = GetFileList(_outboxFtp);
            foreach (var file in outboxFiles)
            {
                string[] fileParts = file.Split('.');
                // A name is processed unless it has exactly one dot and an unsupported extension:
                // "12345" and "a.csv" pass, "a.txt" is skipped, and "a.b.txt", with three parts,
                // passes. ProcessFile then filters again by the selected format.
                if (fileParts.Length != 2 || _supportedFileFormats.Contains("." + fileParts[1]))
                    ProcessFile(_outboxFtp, file);
            }
        }

        private void SynchronizeSentFailedDelivered()
        {
            // The two arrays are paired by index, so sent, failed and delivered each sync from
            // their remote directory to the matching local one.
            string[] ftpDirectories = { _sentFtp, _failedFtp, _deliveredFtp };
            string[] localDirectories = { _sentLocal, _failedLocal, _deliveredLocal };

            for (int i = 0; i < ftpDirectories.Length; i++)
            {
                var ftpFilenames = new List<string>(GetFileList(ftpDirectories[i]));
                var localFiles = new Dictionary<string, FileInfo>();
                var localnfo = new DirectoryInfo(localDirectories[i]);
                // Local names go into a dictionary keyed by name; names found remotely are
                // removed, so at the end only files that exist locally but not remotely remain.
                foreach (var fi in localnfo.EnumerateFiles())
                {
                    localFiles.Add(fi.Name, fi);
                }
                foreach (var ftpFilename in ftpFilenames)
                {
                    if (!localFiles.ContainsKey(ftpFilename))
                    {
                        // A remote name that would resolve outside the local directory, such as
                        // "../x", is logged and skipped instead of written.
                        if (!IsInsideDirectory(localDirectories[i], ftpFilename))
                        {
                            Log(string.Format("Error: Skipped file with invalid name @ SynchronizeSentFailedDelivered({0})", ftpFilename));
                            continue;
                        }

                        // Download to local directory
                        string fileContent = Download(ftpDirectories[i], ftpFilename);
                        // A failed download writes no local file, so the next run tries again.
                        if (fileContent == null) continue;
                        try
                        {
                            // File.Create overwrites any existing file, and the downloaded text is
                            // encoded again with the configured encoding.
                            using (var fs = File.Create(Path.Combine(localDirectories[i], ftpFilename)))
                            {
                                var bytes = _fileEncoding.GetBytes(fileContent);
                                fs.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(string.Format("Exception @ SynchronizeSentFailedDelivered({0}): {1}", ftpFilename, ex.Message));
                            LogLow(string.Format("StackTrace @ SynchronizeSentFailedDelivered({0}): {1}", ftpFilename, ex.StackTrace));
                        }
                    }
                    else localFiles.Remove(ftpFilename);
                }
                // Local files with no remote counterpart are deleted, so an empty remote listing,
                // including one from a failed request, empties the local directory.
                if (localFiles.Count > 0)
                {
                    foreach (var localFile in localFiles)
                    {
                        DeleteFromLocalStorage(localDirectories[i], localFile.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the file name, combined with the directory, points to a file inside that directory.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string fileName)
        {
            try
            {
                // An empty directory means the current directory. The base path gets a trailing
                // separator so that "sent2" is not accepted as inside "sent".
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                // Path.Combine returns fileName unchanged when it is rooted, so an absolute name
                // is compared as it is. With directory "sent", the name "../x" resolves outside
                // "sent/" and fails, while "a.sms" gives "sent/a.sms" and passes.
                string fullPath = Path.GetFullPath(Path.Combine(directory ?? string.Empty, fileName));
                // The comparison ignores case, and the length check rejects names that resolve to
                // the directory itself, such as ".".
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                    && fullPath.Length > basePath.Length;
            }
            catch (Exception)
            {
                // Invalid path characters or other errors from GetFullPath count as outside.
                return false;
            }
        }

        /// <summary>
        /// A file that does not exist is ignored, and other errors are logged.
        /// </summary>
        private void DeleteFromLocalStorage(string localPath, string fileName)
        {
            string path = Path.Combine(localPath, fileName);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ DeleteFromLocalStorage({0}): {1}", path, ex.Message));
                LogLow(string.Format("StackTrace @ DeleteFromLocalStorage({0}): {1}", path, ex.StackTrace));
            }
        }

        /// <summary>
        /// Writes a message block near the end of an existing XML inbox file, or at the start of a
        /// new one.
        /// </summary>
        private void SaveXmlToLocalStorage(string localPath, string fileName, string fileContent)
        {
            string path = Path.Combine(localPath, fileName);
            try
            {
                var fileIOPermission = new FileIOPermission(FileIOPermissionAccess.AllAccess, path);
                try
                {
                    // The result of the permission demand is discarded by the empty catch, so the
                    // write below runs either way.
                    fileIOPermission.Demand();
                }
                catch
                {
                }

                using (var fs = new FileStream(path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                {
                    // A file at or above 5 MB only advances the counter: this write still goes to
                    // the current file, and the next message starts a new one.
                    if (fs.Length >= _maxFileSize)
                    {
                        _fileCounterXml++;
                    }
                    fs.Seek(0, SeekOrigin.End);
                    if (fs.Position >= 13)
                    {
                        // The new block is written starting 13 bytes before the current end,
                        // overwriting those bytes. A 500-byte file is written from position 487,
                        // while a new or shorter file is written from its current end.
                        fs.Position -= 13;
                    }
                    var bytes = _fileEncoding.GetBytes(fileContent);
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ SaveToLocalStorage({0}): {1}", path, ex.Message));
                LogLow(string.Format("StackTrace @ SaveToLocalStorage({0}): {1}", path, ex.StackTrace));
            }
        }

        /// <summary>
        /// append true opens the file with FileMode.Append, and false with FileMode.Create, which
        /// truncates an existing file.
        /// </summary>
        private void SaveToLocalStorage(string localPath, string fileName, string fileContent, bool append = false)
        {
            string path = Path.Combine(localPath, fileName);
            FileMode mode = append ? FileMode.Append : FileMode.Create;
            try
            {
                using (var fs = new FileStream(path, mode))
                {
                    // Rotation is decided from the size before writing, so a file already at 5 MB
                    // still receives this message, and only later names change. In Create mode the
                    // length is 0, so only appended files rotate.
                    if (fs.Length >= _maxFileSize)
                    {
                        if (fileName.Contains(".sml"))
                        {
                            _fileCounterSml++;
                        }
                        else if (fileName.Contains(".csv"))
                        {
                            _fileCounterCsv++;
                        }
                    }
                    var bytes = _fileEncoding.GetBytes(fileContent);
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ SaveToLocalStorage({0}): {1}", path, ex.Message));
                LogLow(string.Format("StackTrace @ SaveToLocalStorage({0}): {1}", path, ex.StackTrace));
            }
        }

        #endregion Helper methods

        /// <summary>
        /// Writes one received SMS into the local inbox in the selected format; the file reaches
        /// the server on the next SynchronizeInbox.
        /// </summary>
        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            // Decide if we must create a new file at each received message
            bool createnew = true;

            string desfilei = string.Empty;
            StringBuilder sbi = new StringBuilder();
            try
            {
                switch (_fileFormat)
                {
                    // Simple: one file per sender, holding only the text. createnew false means
                    // FileMode.Create, so a later message from the same sender replaces the file.
                    case ("Simple"):
                        desfilei = sms.Sender;
                        sbi.AppendLine(sms.MessageData);
                        createnew = false;
                        break;
                    // Verbose: one file per message id, with sender, receiver and text on three
                    // lines, also written with FileMode.Create.
                    case ("Verbose"):
                        desfilei = sms.MessageId + ".sms"; // file name should be the related message id
                        sbi.AppendLine(sms.Sender);
                        sbi.AppendLine(sms.Receiver);
                        sbi.AppendLine(sms.MessageData);
                        createnew = false;
                        break;
                    // List: appends a "sender text" line to the current numbered .sml file;
                    // createnew stays true, which SaveToLocalStorage treats as append.
                    case ("List"):
                        desfilei = "incoming_list" + _fileCounterSml + ".sml";
                        sbi.Append(sms.Sender);
                        sbi.Append(' ');
                        sbi.AppendLine(sms.MessageData);
                        break;
                    // CSV: appends receiver, text and received time separated by the culture list
                    // separator; the time is formatted in the current culture's default format.
                    case ("CSV"):
                        desfilei = "incoming_csv" + _fileCounterCsv + ".csv";
                        sbi.Append(sms.Receiver);
                        sbi.Append(_listSeparator);
                        sbi.Append(sms.MessageData);
                        sbi.Append(_listSeparator);
                        sbi.AppendLine(sms.ReceivedTime.ToString());
                        break;
                    // XML: the opening <messages> line is added only when the file does not exist
                    // yet. Each block ends with the closing tag, and SaveXmlToLocalStorage writes
                    // the block near the end of the file.
                    case ("XML"):
                        desfilei = "incoming_xml" + _fileCounterXml + ".xml";
                        if (!File.Exists(Path.Combine(_inboxLocal, desfilei)))
                        {
                            sbi.AppendLine("<messages>");
                        }
                        sbi.AppendLine("\t<message>");
                        sbi.AppendLine("\t\t<originator>" + sms.Sender + "</originator>");
                        sbi.AppendLine("\t\t<recipient>" + sms.Receiver + "</recipient>");
                        sbi.AppendLine("\t\t<text>" + sms.MessageData + "</text>");
                        sbi.AppendLine("\t\t<time>" + sms.ReceivedTime.ToString() + "</time>");
                        sbi.AppendLine("\t\t<messagetype>" + sms.MessageType + "</messagetype>");
                        sbi.AppendLine("\t</message>");
                        sbi.AppendLine("</messages>");
                        SaveXmlToLocalStorage(_inboxLocal, desfilei, sbi.ToString());
                        return true;
                }
                // An unmatched format leaves the name empty, so the path is the inbox directory
                // itself. Opening it throws inside SaveToLocalStorage, which logs the error, and
                // true is still returned.
                SaveToLocalStorage(_inboxLocal, desfilei, sbi.ToString(), createnew);
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ MessageReceived: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ MessageReceived: {0}", ex.StackTrace));
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method is triggered when outgoing sms message processing is failed.
        /// </summary>
        /// <param name="sms"></param>
        /// <returns></returns>
        public override bool OnMessageDeliveryToHandsetFailed(OzApplicationSMS sms)
        {
            // A fresh SFTP client is connected for this callback because it runs outside
            // Synchronize. Connect is outside the try, so a connection failure propagates to the
            // host instead of being logged.
            SftpClient client = null;
            if (_securityMode.StartsWith("SFTP"))
            {
                client = new SftpClient(_ftpAddress, int.Parse(_ftpPort), _ftpUsername, _ftpPassword);
                client.Connect();
            }
            try
            {
                string fileName = string.Empty;
                switch (_fileFormat)
                {
                    case ("Simple"):
                        fileName = sms.Receiver;
                        // Simple files are named after the recipient, so the sent file carrying
                        // the receiver's number is moved. No client is passed, so in SFTP mode the
                        // shared client is used.
                        Move(_sentFtp, _failedFtp, fileName);
                        break;
                    case ("Verbose"):
                    case ("List"):
                    case ("CSV"):
                    case ("XML"):
                        // Other formats look for "<message id>.sms", the name under which List,
                        // CSV and XML processing upload each message into the sent directory.
                        fileName = sms.MessageId + ".sms";
                        Move(_sentFtp, _failedFtp, fileName, client);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ MessageDeliveredToNetwork: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ MessageDeliveredToNetwork: {0}", ex.StackTrace));
                return false;
            }
            if (client != null)
            {
                client.Disconnect();
            }
            return true;
        }

        /// <summary>
        /// Same flow as the failure callback, but the sent file is moved to the delivered
        /// directory.
        /// </summary>
        public override bool OnMessageDeliveredToHandset(OzApplicationSMS sms)
        {
            SftpClient client = null;
            if (_securityMode.StartsWith("SFTP"))
            {
                client = new SftpClient(_ftpAddress, int.Parse(_ftpPort), _ftpUsername, _ftpPassword);
                client.Connect();
            }
            try
            {
                string fileName = string.Empty;
                switch (_fileFormat)
                {
                    case ("Simple"):
                        fileName = sms.Receiver;
                        Move(_sentFtp, _deliveredFtp, fileName);
                        break;
                    case ("Verbose"):
                    case ("List"):
                    case ("CSV"):
                    case ("XML"):
                        fileName = sms.MessageId + ".sms";
                        Move(_sentFtp, _deliveredFtp, fileName, client);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ MessageDeliveredToNetwork: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ MessageDeliveredToNetwork: {0}", ex.StackTrace));
                return false;
            }
            if (client != null)
            {
                client.Disconnect();
            }
            return true;
        }

        /// <summary>
        /// Same flow again, moving the sent file to the failed directory when delivery to the
        /// network fails.
        /// </summary>
        public override bool OnMessageDeliveryToNetworkFailed(OzApplicationSMS sms)
        {
            SftpClient client = null;
            if (_securityMode.StartsWith("SFTP"))
            {
                client = new SftpClient(_ftpAddress, int.Parse(_ftpPort), _ftpUsername, _ftpPassword);
                client.Connect();
            }
            string desfile = string.Empty;
            try
            {
                switch (_fileFormat)
                {
                    case ("Simple"):
                        desfile += sms.Receiver;
                        Move(_sentFtp, _failedFtp, desfile);
                        break;
                    case ("Verbose"):
                    case ("List"):
                    case ("CSV"):
                    case ("XML"):
                        desfile += sms.MessageId + ".sms";
                        Move(_sentFtp, _failedFtp, desfile, client);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception @ MessageDeliveryFailed: {0}", ex.Message));
                LogLow(string.Format("StackTrace @ MessageDeliveryFailed: {0}", ex.StackTrace));
                return false;
            }
            if (client != null)
            {
                client.Disconnect();
            }
            return true;
        }

        /// <summary>
        /// Process the received file.
        /// </summary>
        /// <param name="fileName">Target file filename in the outbox FTP directory.</param>
        private void ProcessFile(string ftpDirectory, string fileName)
        {
            // Creates the "sending" marker before downloading and removes it at the end. Files
            // that do not match the selected format are still locked, downloaded and unlocked, and
            // they stay in the outbox for the next run.
            LockFile(ftpDirectory, fileName, "sending");
            string fileContent = Download(ftpDirectory, fileName);
            // A failed download (null) leaves the file in the outbox for the next run.
            if (fileContent == null) { UnlockFile(ftpDirectory, fileName, "sending"); return; }
            // Simple and Verbose files are moved to the sent directory unchanged. List, CSV and
            // XML files are expanded into one upload per message in the sent directory and then
            // deleted from the outbox.
            switch (_fileFormat)
            {
                case ("Simple"):
                    // Simple files must have no dot, because the whole name is the recipient
                    // number.
                    if (!fileName.Contains("."))
                    {
                        SendSimpleFileSms(fileContent, fileName);
                        Move(_outboxFtp, _sentFtp, fileName);
                    }
                    break;
                case ("Verbose"):
                    // Send verbose file if the format is ".sms".
                    if (fileName.Contains(".sms"))
                    {
                        // Any name containing ".sms" qualifies, such as "a.sms"; the file is moved
                        // to the sent directory under its own name.
                        SendVerboseFileSms(fileContent);
                        Move(_outboxFtp, _sentFtp, fileName);
                    }
                    break;
                case ("List"):
                    // Send list file if the format is ".sml"
                    if (fileName.Contains(".sml"))
                    {
                        // Each line is sent separately before the source file is deleted from the
                        // outbox.
                        SendListFileSms(fileName, fileContent);
                        // It is finish so remove the file from outbox.
                        Delete(_outboxFtp, fileName);
                    }
                    break;
                case ("CSV"):
                    // Send csv file if the format is ".csv"
                    if (fileName.Contains(".csv"))
                    {
                        SendCsvFileSms(fileContent);
                        Delete(_outboxFtp, fileName);
                    }
                    break;
                case ("XML"):
                    if (fileName.Contains(".xml"))
                    {
                        SendXmlFileSms(fileContent);
                        Delete(_outboxFtp, fileName);
                    }
                    break;
            }
            // Also reached when no case matched. An exception from a sender method, such as
            // invalid XML in LoadXml, leaves before this line, so the marker remains.
            UnlockFile(ftpDirectory, fileName, "sending");
        }

        /// <summary>
        /// Generate a sms from simple file content and filename and send it.
        /// </summary>
        /// <param name="sms">Simple file content.</param>
        /// <param name="fileName">Simple file name.</param>
        private void SendSimpleFileSms(string sms, string fileName)
        {
            // Keeps only the text after the last '/', so a name passed with a path still yields
            // just the number; the whole file content becomes the message text.
            fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);

            // Create the outgoing SMS.
            OzApplicationSMS outgoingMessage = new OzApplicationSMS
            {
                // Get the filename as the recipient number.
                Receiver = fileName,

                // File content is the message content.
                MessageData = sms
            };
            SmsServer.SendMessage(outgoingMessage);
        }

        /// <summary>
        /// Generate a sms from verbose file content and send it.
        /// </summary>
        /// <param name="sms">Verbose file content.</param>
        private void SendVerboseFileSms(string sms)
        {
            // Splits into at most three parts on '\n': "A\nB\nhi\nthere" gives sender A, receiver
            // B and text "hi\nthere". A '\r' before a line break stays at the end of its value,
            // and content with fewer than two line breaks is logged and not sent.
            string[] fileparts = sms.Split("\n".ToCharArray(), 3);
            //If a criterium is not satisfied, don't create the message.
            if (fileparts.Length != 3)
            {
                Log("Error: Wrong parameter count for file format verbose. For more information please see the online documentation for this file format.");
                return;
            }

            //Create a new outgoing SMS from verbose file data.
            OzApplicationSMS outgoingMessage = new OzApplicationSMS
            {
                Sender = fileparts[0],
                Receiver = fileparts[1],
                MessageData = fileparts[2]
            };

            // The returned id is stored on the local object only.
            string id = SmsServer.SendMessage(outgoingMessage);
            outgoingMessage.MessageId = id;
        }

        /// <summary>
        /// Generate smses from list file content and send it.
        /// </summary>
        /// <param name="fileName">List file name.</param>
        /// <param name="fileContent">List file content.</param>
        private void SendListFileSms(string fileName, string fileContent)
        {
            // Each line is "recipient text", split at the first space: "123 hi there" gives
            // recipient 123 and text "hi there". A line without a space, including an empty one
            // after a final line break, is logged and skipped.
            string[] parts = fileContent.Split('\n');
            foreach (string part in parts)
            {
                string[] line = part.Split(" ".ToCharArray(), 2);
                if (line.Length != 2)
                {
                    Log("Error: Wrong parameter count for file format list. For more information please see the online documentation for this file format.");
                    continue;
                }

                OzApplicationSMS outgoingMessage = new OzApplicationSMS
                {
                    // The first word is the recipient number.
                    Receiver = line[0],

                    // The rest of the line is the message content.
                    MessageData = line[1]
                };
                // The raw line is then uploaded to the sent directory as "<id>.sms", the name the
                // delivery callbacks move.
                string id = SmsServer.SendMessage(outgoingMessage);

                // Set the message ID for the sms
                outgoingMessage.MessageId = id;

                // Move it to the Sent folder.
                Upload(_sentFtp, id + ".sms", part);
            }
        }

        private void SendCsvFileSms(string sms)
        {
            string[] smsParts = sms.Split('\n');

            foreach (var s in smsParts)
            {
                // Every character of the list separator splits fields. The first field is the
                // recipient, the last is the time, and everything between is joined without
                // separators, so "123;a;b;t" with ';' gives the text "ab".
                string[] text = s.Split(_listSeparator.ToCharArray());

                string receiver = text[0];
                string msg = string.Empty;
                for (int i = 1; i < text.Length - 1; i++)
                {
                    msg += text[i];
                }
                // An unparsable time leaves time at DateTime's default value.
                DateTime.TryParse(text[text.Length - 1], out DateTime time);

                // The first and last characters are stripped when the value is longer than two
                // characters and starts with a quote, so "\"123\"" becomes 123.
                if (receiver.Length > 2 && receiver[0] == '\"')
                    receiver = receiver.Substring(1, receiver.Length - 2);
                
                // The message is unquoted in the same way, and doubled quotes become single ones,
                // as in CSV quoting.
                if (msg.Length > 2 && msg[0] == '\"')
                {
                    msg = msg.Substring(1, msg.Length - 2);
                    msg = msg.Replace("\"\"", "\"");
                }

                OzApplicationSMS outgoingMessage = new OzApplicationSMS
                {
                    Receiver = receiver,
                    MessageData = msg,
                    SentTime = time
                };
                string id = SmsServer.SendMessage(outgoingMessage);
                outgoingMessage.MessageId = id;
                // The parsed message text, not the raw line, is uploaded to the sent directory as
                // "<id>.sms".
                Upload(_sentFtp, id + ".sms", msg);
            }
        }

        private void SendXmlFileSms(string sms)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(sms);
            // The root is taken from FirstChild, so a file that starts with an XML declaration or
            // a comment has that node first, and nothing is sent.
            string t = xmlDoc.FirstChild.Name.ToLowerInvariant();
            if (t != "messages")
            {
                return;
            }
            // Only <message> children are read, matched case-insensitively; other children are
            // skipped.
            foreach (XmlNode xn in xmlDoc.FirstChild.ChildNodes)
            {
                if (xn.Name.ToLowerInvariant() != "message")
                {
                    continue;
                }
                XmlNodeList nodes = xn.ChildNodes;
                var outgoingMessage = new OzApplicationSMS();
                foreach (XmlNode node in nodes)
                {
                    string name = node.Name.ToLowerInvariant();
                    // Child names are matched case-insensitively. Unknown elements are ignored,
                    // and a missing element leaves that property unset.
                    switch (name)
                    {
                        case "originator":
                            // InnerXml keeps markup and entities as written, so "&amp;" reaches
                            // the message as "&amp;".
                            outgoingMessage.Sender = node.InnerXml;
                            break;
                        case "recipient":
                            outgoingMessage.Receiver = node.InnerXml;
                            break;
                        case "text":
                            outgoingMessage.MessageData = node.InnerXml;
                            break;
                        case "time":
                            if (DateTime.TryParse(node.InnerXml, out DateTime d))
                            {
                                outgoingMessage.SentTime = d;
                            }
                            break;
                        case "messagetype":
                            outgoingMessage.MessageType = node.InnerXml;
                            break;
                        default:
                            break;
                    }
                }
                // One message is sent per <message> element, and its text is uploaded to the sent
                // directory as "<id>.sms".
                string id = SmsServer.SendMessage(outgoingMessage);
                outgoingMessage.MessageId = id;
                Upload(_sentFtp, id + ".sms", outgoingMessage.MessageData);
            }
        }
        #endregion Methods
    }
}
