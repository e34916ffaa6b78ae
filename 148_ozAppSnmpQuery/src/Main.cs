/*
 * Polls an SNMP agent on a timer and sends SMS alerts through the hosting SMS server when the
 * reply meets configured conditions. OnInit loads saved settings, registers a settings menu item
 * and starts the timer. Each tick sends one SNMP GET for the configured OID, logs the reply, then
 * tests the value against up to two conditions and optionally alerts when the agent does not
 * answer. Posting the settings form saves it, reloads the fields and reschedules the timer. The
 * form handlers and the timer callback share the private configuration fields.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;
using ozApplicationAPI;
using OzSnmpLibrary;

using Timer = System.Timers.Timer;

namespace ozAppSnmpQuery
{
    public class Main : OzApplicationEventsImpl
    {
        #region Private fields
        /// <summary>
        /// Filled by OnInit from SmsServer.GetConfigDir(); OnInit must run before the settings form
        /// is posted, since saving uses the path built from it.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";

        /// <summary>
        /// Serves as the form identity for both LoadForm and SaveForm and is echoed back as
        /// "formName" whenever the settings form is shown.
        /// </summary>
        private const string ConfigFormName = "ozAppSnmpQuery.ConfigForm";
        /// <summary>
        /// One timer instance is reused across reschedules; ScheduleQuery stops and restarts it
        /// rather than creating a new one.
        /// </summary>
        private readonly Timer timer = new Timer();

        // configuration values
        private string snmpAgentHost = "127.0.0.1";
        /// <summary>
        /// Defaults below hold until a settings file or form post replaces them; port 161 and
        /// interval 60 also serve as fallbacks when those entries fail to parse.
        /// </summary>
        private int snmpAgentPort = 161;
        private string oid = "1.3.6.1.2.1.1.5.0";
        /// <summary>
        /// Seconds between queries; ScheduleQuery multiplies by 1000, and zero or less leaves
        /// polling off.
        /// </summary>
        private int queryInterval = 60;
        private string snmpProtocolVersion = "v1";
        private string communityName = "public";
        /// <summary>
        /// Template for the SMS text, where "$HOST" and "$OID" are replaced at send time.
        /// </summary>
        private string smsAlertText;
        private string telephoneNumbers;
        /// <summary>
        /// The three flags are false until settings are loaded, so no condition is tested and no
        /// SMS is sent before then.
        /// </summary>
        private bool sendSms1;
        private string smsOption1;
        private string sms1Value;
        private bool sendSms2;
        private string smsOption2;
        private string sms2Value1;
        private string sms2Value2;
        private bool sendSms3;

        #endregion

        #region Private properties
        private int SnmpProtocolVersionInt
        {
            // Only the exact string "v1" yields 0; any other value, including "" from a missing
            // entry, yields 1.
            get { return snmpProtocolVersion == "v1" ? 0 : 1; }
        }
        #endregion

        #region taken from EventHandlerImpl
        public override void OnInit()
        {
            configDir = SmsServer.GetConfigDir();
            // With no saved file, the field initializer defaults stay in effect (port 161,
            // interval 60 s).
            configFileName = configDir + Path.DirectorySeparatorChar + "snmpquery.txt";

            var configData = new Hashtable();

            // The empty table above is only a placeholder; LoadForm's out parameter replaces it.
            if (new FileInfo(configFileName).Exists)
            {
                // load file contents
                SmsServer.LoadForm(ConfigFormName, configFileName, out configData);
                SetConfigData(configData);
            }
            RegisterMenuItems();
            // Scheduling comes after loading so the first timer uses the saved interval, not the
            // default.
            ScheduleQuery();
        }

        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            // Only the "General" and "ServicePeriod" tabs are hidden; every other tab name is
            // shown.
            switch (tabName)
            {
                case "General":
                    return false;
                case "ServicePeriod":
                    return false;
                case "Logging":
                    return true;
                case "Advanced":
                    return true;
                default:
                    return true;
            }
        }

        public override OzApplicationDescription OnGetDescription()
        {
            var description = new OzApplicationDescription
            {
                ServiceName = "SNMP monitoring server - initiates SNMP queries",
                ServiceIcon80X56 = "snmpquery.gif",
                ServiceDescription = "This SNMP monitoring tool, can query an SNMP agent by requesting the value of an OID with an SNMP GET request. If the returned value matches a condition, it can send an SMS message(s).",
                ServiceDescriptionShort = "SNMP value checker and SMS alerter.",
                ServiceGroup = "SNMP network monitoring and SMS notifications",
                LicenceName = "SNQ"
            };
            return description;

        }
        #endregion

        #region MenuItem methods
        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("SNMP Query settings", true, true);
        }

        public override object OnMenuItemClick(string menuItemName)
        {
            // Any other menu name gets an empty string rather than a form.
            if (menuItemName == "SNMP Query settings")
            {
                return GetFormWithSettings();
            }

            return "";
        }

        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "SNMP Query settings")
            {
                // Order matters: the raw post is persisted first, then parsed into fields, and
                // only then is the timer restarted so a changed interval takes effect at once.
                SmsServer.SaveForm(ConfigFormName, configFileName, postData);
                SetConfigData(postData);
                ScheduleQuery();
                // The form is rebuilt from the parsed fields, so an unparsable port in the post
                // comes back as 161.
                return GetFormWithSettings();
            }
            return "";
        }

        private Hashtable GetFormWithSettings()
        {
            var configData = GetConfigData();
            // GetConfigData builds a fresh table on each call, so adding "formName" cannot collide
            // with an existing key.
            configData.Add("formName", ConfigFormName);
            return configData;
        }

        #endregion

        #region Query methods
        private void ScheduleQuery()
        {
            try
            {
                //stop an existing query process
                if (timer.Enabled)
                {
                    // Stopping first ensures a reschedule never leaves the previous interval
                    // running.
                    timer.Stop();
                }

                if (queryInterval > 0)
                {
                    // setup the timer for repeated queries
                    timer.Interval = queryInterval * 1000;
                    // Removing before adding keeps exactly one subscription however often this
                    // runs; removing a handler that was never added does nothing.
                    timer.Elapsed -= TimerTick;
                    timer.Elapsed += TimerTick;
                    // Elapsed then fires every Interval ms on a thread-pool thread, because
                    // AutoReset keeps its default of true.
                    timer.Start();

                    Log(timer.Enabled ? string.Format("Query scheduled. Query Interval: {0} ms.", timer.Interval) : "Timer error.");
                }
                else
                {
                    // A zero or negative interval, such as a posted "-5", leaves the timer
                    // stopped.
                    Log("Query interval is empty.");
                }
            }
            catch (Exception e)
            {
                // An interval above 2147483 seconds overflows the int product; a non-positive
                // result makes the Interval setter throw, which lands here with polling left
                // stopped.
                LogLow(string.Format("Exception @ scheduleQuery(): {0}", e.Message));
            }
        }

        private void TimerTick(object sender, EventArgs eArgs)
        {
            try
            {
                // Only the class's own timer triggers a query.
                if (sender == timer)
                {
                    var snmpResponse = new SnmpQuery(snmpAgentHost, snmpAgentPort, SnmpProtocolVersionInt)
                                        .SnmpGet(oid, communityName);
                    // A null reply is treated as the agent being unreachable; the return skips
                    // both value conditions.
                    if (snmpResponse == null)
                    {
                        Log(string.Format("Host ({0}:{1}) is unreachable", snmpAgentHost, snmpAgentPort));
                        if (sendSms3)
                        {
                            SendAlert();
                        }
                        return;
                    }
                    // When the OID is not among the returned keys, the whole variable list is
                    // logged instead, and the conditions below are not tested.
                    if (snmpResponse.ContainsKey(oid))
                    {
                        var value = snmpResponse.GetValue(oid);
                        Log(string.Format("Query ok. Response received for '{0}'. Received value is: {1} ",
                                          oid,
                                          !string.IsNullOrEmpty(value) ? value : snmpResponse.GetVarList()));
                    }
                    else
                    {
                        Log(string.Format("Query ok. Response received for '{0}'. Received value is/are: {1} ",
                                          oid, snmpResponse.GetVarList()));
                    }

                    // Conditions 1 and 2 are independent, so one tick can send two messages when
                    // both hold.
                    if (snmpResponse.ContainsKey(oid))
                    {
                        var value = snmpResponse.GetValue(oid);
                        
                        //below if s are for the sms options
                        if (sendSms1)
                        {

                            // smsOption1 is only non-null after SetConfigData, and sendSms1 stays
                            // false until then, so this comparison always sees a loaded string.
                            if (smsOption1.Equals("="))
                            {
                                // The comparison is numeric when both sides parse as numbers,
                                // otherwise textual, ignoring case under the invariant culture.
                                // So "9" < "10" is true, and "ON" = "on" matches.
                                if (CompareValues(value, sms1Value) == 0)
                                {
                                    Log(string.Format("Matching: {0} = {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals("<"))
                            {
                                // Numeric example: value "9" against "10" compares 9.0 with 10.0,
                                // so "<" fires even though "9" sorts after "10" as text.
                                if (CompareValues(value, sms1Value) < 0)
                                {
                                    Log(string.Format("Matching: {0} < {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals(">"))
                            {
                                if (CompareValues(value, sms1Value) > 0)
                                {
                                    Log(string.Format("Matching: {0} > {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals("<="))
                            {
                                if (CompareValues(value, sms1Value) <= 0)
                                {
                                    Log(string.Format("Matching: {0} <= {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals(">="))
                            {
                                if (CompareValues(value, sms1Value) >= 0)
                                {
                                    Log(string.Format("Matching: {0} >= {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals("<>"))
                            {
                                // "5.0" and "5" parse to the same number, so "<>" does not fire
                                // for them.
                                if (CompareValues(value, sms1Value) != 0)
                                {
                                    Log(string.Format("Matching: {0} <> {1}", value, sms1Value));
                                    SendAlert();
                                }
                            }
                            else if (smsOption1.Equals("matching"))
                            {
                                try {
                                    // sms1Value is used as the pattern itself; an invalid pattern
                                    // throws, is caught just below, and the tick continues with
                                    // condition 2.
                                    var r = new Regex(sms1Value);
                                    // Match is unanchored, so the pattern "up" succeeds on
                                    // "backup"; add ^ and $ to the pattern for a whole-value
                                    // match.
                                    if (r.Match(value).Success)
                                    {
                                        Log(string.Format("Regular expression: \"{0}\" matching \"{1}\"",
                                            value,
                                            sms1Value));
                                        SendAlert();
                                    }
                                } catch (Exception e)
                                { 
                                    LogLow("Exception @ timerTick(): " + e.Message);
                                }
                            }
                            else if (smsOption1.Equals("not matching"))
                            {
                                try
                                {
                                    var r = new Regex(sms1Value);
                                    if (!r.Match(value).Success)
                                    {
                                        Log(string.Format("Regular expression matching: \"{0}\" not matching \"{1}\"",
                                            value,
                                            sms1Value));
                                        SendAlert();
                                    }
                                } catch (Exception e)
                                { 
                                    LogLow("Exception @ timerTick(): " + e.Message);
                                }
                            }
                            else
                            {
                                LogLow("Unkown operation.");
                            }
                        }

                        if (sendSms2)
                        {
                            if (smsOption2.Equals("between"))
                            {
                                // Both bounds are inclusive and compared numerically when all
                                // sides parse as numbers, otherwise as text. With bounds "10"
                                // and "20", the value "15" matches but "9" does not.
                                if (CompareValues(value, sms2Value1) >= 0 
                                    && CompareValues(value, sms2Value2) <= 0)
                                {
                                    Log(string.Format("Matching: {0} is between {1} and {2}", value, sms2Value1, sms2Value2));
                                    SendAlert();
                                }
                            }
                            else if (smsOption2.Equals("not between"))
                            {
                                // sms2Value1 acts as the lower bound and sms2Value2 as the upper.
                                // With bounds 10 and 20, "25" fires and "10" does not. If swapped
                                // to 20 and 10, no number is between and every number is not
                                // between.
                                if (CompareValues(value, sms2Value1) < 0 
                                    || CompareValues(value, sms2Value2) > 0)
                                {
                                    Log(string.Format("Matching: {0} is not between {1} and {2}", value, sms2Value1, sms2Value2));
                                    SendAlert();
                                }
                            }
                            else
                            {
                                Log("Unkown operation.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure in a tick is logged here and the timer keeps running, so the
                // next tick retries.
                Log(string.Format("Exception: {0}", e.Message));
                LogLow(string.Format("StackTrace: {0}", e.StackTrace));
            }
        }

        private void SendAlert()
        {
            //send sms

            try
            {
                // Receiver is the raw configured string, handed to SmsServer unchanged.
                var sms = new OzApplicationSMS()
                {
                    MessageData = GetFinalMessage(smsAlertText), 
                    Receiver = telephoneNumbers
                };
                SmsServer.SendMessage(sms);
                Log("Message sent: " + GetFinalMessage(smsAlertText) + ", to: " + telephoneNumbers);
            } catch (Exception e)
            {
                // Send failures are swallowed so a later condition in the same tick can still
                // send.
                LogLow("Exception @ timerTick(): " + e.Message);
                LogLow("StackTrace @ timerTick(): " + e.StackTrace);
            }
        }

        private string GetFinalMessage(string p)
        {
            // Replacement is case-sensitive: with host "srv1", "$HOST down" becomes "srv1 down",
            // while "$host" stays as typed.
            p = p.Replace("$HOST", snmpAgentHost);
            p = p.Replace("$OID", oid);
            return p;
        }

        /// <summary>
        /// Compares two strings numerically when both parse as numbers, otherwise as text.
        /// </summary>
        private static int CompareValues(string a, string b)
        {
            double x, y;
            // Both must parse under the invariant culture with NumberStyles.Float, which allows
            // sign, decimal point, exponent and surrounding spaces but no thousands separators; so
            // "1e3" against "999" gives 1000 > 999.
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            // If either side is not numeric, both are compared as case-insensitive invariant text.
            // So "10" against "abc" is textual, and a null string sorts before any other.
            return string.Compare(a, b, true, CultureInfo.InvariantCulture);
        }

        #endregion

        #region private methods
        private void Log(string message)
        {
            // Log is gated by CanLogMsgs and LogLow by CanLogComm, so detail such as stack traces
            // only appears when that second flag is on.
            if (SmsServer.CanLogMsgs)
            {
                SmsServer.Log(message);
            }
        }

        private void LogLow(string message)
        {
            if (SmsServer.CanLogComm)
            {
                SmsServer.Log(message);
            }
        }

        #endregion

        #region Config form methods
        /// <summary>
        /// Keys are looked up in upper case, so the loaded or posted table must carry upper-cased
        /// names.
        /// </summary>
        private void SetConfigData(Hashtable configData)
        {
            // A missing entry becomes "" rather than the field's default; only port and interval
            // fall back to 161 and 60.
            snmpAgentHost = GetString(configData["tbSnmpAgentHost".ToUpper()]);
            snmpAgentPort = String2Int(GetString(configData["tbSnmpAgentPort".ToUpper()]), 161);
            queryInterval = String2Int(GetString(configData["tbQueryInterval".ToUpper()]), 60);
            oid = GetString(configData["tbOid".ToUpper()]);
            snmpProtocolVersion = GetString(configData["cbSnmpProtocolVersion".ToUpper()]);
            communityName = GetString(configData["tbCommunityName".ToUpper()]);
            smsAlertText = GetString(configData["tbSmsAlertText".ToUpper()]);
            telephoneNumbers = GetString(configData["tbTelephoneNumbers".ToUpper()]);
            // Checkbox entries count as set only when their value is exactly "on".
            sendSms1 = String2Bool(GetString(configData["chbSendSms1".ToUpper()]));
            smsOption1 = GetString(configData["cbSmsOption1".ToUpper()]);
            sms1Value = GetString(configData["tbSms1Value".ToUpper()]);
            sendSms2 = String2Bool(GetString(configData["chbSendSms2".ToUpper()]));
            smsOption2 = GetString(configData["cbSmsOption2".ToUpper()]);
            sms2Value1 = GetString(configData["tbSms2Value1".ToUpper()]);
            sms2Value2 = GetString(configData["tbSms2Value2".ToUpper()]);
            sendSms3 = String2Bool(GetString(configData["chbSendSms3".ToUpper()]));
        }

        private Hashtable GetConfigData()
        {
            // Keys here keep their mixed-case form; booleans are written by bool.ToString as
            // "True" or "False".
            return new Hashtable()
                {
                    {"tbSnmpAgentHost", snmpAgentHost},
                    {"tbSnmpAgentPort", snmpAgentPort.ToString(CultureInfo.InvariantCulture)},
                    {"tbOid", oid},
                    {"cbSnmpProtocolVersion", snmpProtocolVersion},
                    {"tbCommunityName", communityName},
                    {"tbSmsAlertText", smsAlertText},
                    {"tbTelephoneNumbers", telephoneNumbers},
                    {"chbSendSms1", sendSms1.ToString(CultureInfo.InvariantCulture)},
                    {"cbSmsOption1", smsOption1},
                    {"tbSms1Value", sms1Value},
                    {"chbSendSms2", sendSms2.ToString(CultureInfo.InvariantCulture)},
                    {"cbSmsOption2", smsOption2},
                    {"tbSms2Value1", sms2Value1},
                    {"tbSms2Value2", sms2Value2},
                    {"chbSendSms3", sendSms3.ToString(CultureInfo.InvariantCulture)}
                };

        }

        private static bool String2Bool(string s)
        {
            // Only "on" is true; "", "True" and any other text are false.
            return s == "on";
        }

        private static int String2Int(string s, int def)
        {
            try
            {
                // Empty, non-numeric or out-of-range text such as "99999999999" makes Parse throw,
                // and the default is returned instead.
                return int.Parse(GetString(s));
            }
            catch
            {
                return def;
            }
        }

        private static string GetString(object o)
        {
            // Missing entries come back as ""; a value that is not a string makes the cast throw.
            return o == null ? "" : (string)o;
        }
        #endregion

    }
}
