/*
 * Runs an SMS voting service on the ozApplicationAPI platform. It holds up to 20 keywords and a
 * reply text for unknown keywords. OnInit loads these from keywords.txt and registers the Keywords
 * and Results menu items. Each incoming message is appended as one line to a KEY_ file for its
 * keyword, or to KEY_UNKNOWN.txt, and also to ALLINCOMING.txt. DisplayResults counts the lines in
 * those files. The Keywords array and configDir are shared by every path, and OnInit sets
 * configDir, so it has to run before any message, form post or results request.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using ozApplicationAPI;

namespace welsaLio
{
    public class Main : OzApplicationEventsImpl
    {
        private string configDir = "";
        private string configFileName = "";
        private const string ConfigFormName = "welsaLio.Form1";

        /// <summary>
        /// Slot i holds the keyword typed into form field textBox(i+1). The entries stay null until
        /// a config is loaded, and DisplayResults treats that as "not configured". Once loaded, an
        /// empty string marks an unused slot.
        /// </summary>
        public string[] Keywords = new string[20];
        private string unkownKeywordMessage = "Unknown keyword, try again!";

        /// <summary>
        /// Reads the upper-cased field keys TEXTBOX1 to TEXTBOX20 and UNKOWNKEYWORD. GetString
        /// turns a missing key into "", so after this runs no slot is null and unused slots are
        /// empty.
        /// </summary>
        private void SetConfigData(Hashtable configData)
        {
            Keywords[0] = GetString(configData["textBox1".ToUpper()]);
            Keywords[1] = GetString(configData["textBox2".ToUpper()]);
            Keywords[2] = GetString(configData["textBox3".ToUpper()]);
            Keywords[3] = GetString(configData["textBox4".ToUpper()]);
            Keywords[4] = GetString(configData["textBox5".ToUpper()]);
            Keywords[5] = GetString(configData["textBox6".ToUpper()]);
            Keywords[6] = GetString(configData["textBox7".ToUpper()]);
            Keywords[7] = GetString(configData["textBox8".ToUpper()]);
            Keywords[8] = GetString(configData["textBox9".ToUpper()]);
            Keywords[9] = GetString(configData["textBox10".ToUpper()]);
            Keywords[10] = GetString(configData["textBox11".ToUpper()]);
            Keywords[11] = GetString(configData["textBox12".ToUpper()]);
            Keywords[12] = GetString(configData["textBox13".ToUpper()]);
            Keywords[13] = GetString(configData["textBox14".ToUpper()]);
            Keywords[14] = GetString(configData["textBox15".ToUpper()]);
            Keywords[15] = GetString(configData["textBox16".ToUpper()]);
            Keywords[16] = GetString(configData["textBox17".ToUpper()]);
            Keywords[17] = GetString(configData["textBox18".ToUpper()]);
            Keywords[18] = GetString(configData["textBox19".ToUpper()]);
            Keywords[19] = GetString(configData["textBox20".ToUpper()]);
            unkownKeywordMessage = GetString(configData["UNKOWNKEYWORD".ToUpper()]);
        }

        /// <summary>
        /// Builds the form values under the keys textBox1 to textBox20 plus UNKOWNKEYWORD.
        /// Hashtable.Add throws on a duplicate key, so callers may add only keys outside this set,
        /// as GetFormWithSettings does with formName.
        /// </summary>
        private Hashtable GetConfigData()
        {
            var configData = new Hashtable();
            for (int i = 0; i < 20; i++)
            {
                configData.Add("textBox" + (i + 1), Keywords[i]);
            }
            configData.Add("UNKOWNKEYWORD", unkownKeywordMessage);
            return configData;
        }

        public override void OnInit()
        {
            configDir = SmsServer.GetConfigDir();
            configFileName = configDir + Path.DirectorySeparatorChar + "keywords.txt";
            // If keywords.txt does not exist yet, Keywords keeps its null entries and the default
            // unknown-keyword reply remains in place.
            FileInfo configFile = new FileInfo(configFileName);
            if (configFile.Exists)
            {
                SmsServer.LoadForm(ConfigFormName, configFileName, out Hashtable returnData);
                SetConfigData(returnData);
            }
            RegisterMenuItems();
        }

        /// <summary>
        /// Every tab is shown, including any tab name not listed here.
        /// </summary>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            switch (tabName)
            {
                case "General":
                    return true;

                case "ServicePeriod":
                    return true;

                case "Logging":
                    return true;

                case "Advanced":
                    return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Provide basic information on the application.
        /// </summary>
        public override OzApplicationDescription OnGetDescription()
        {
            var description = new OzApplicationDescription();
            description.ServiceName = "Voting";
            description.ServiceIcon80X56 = "voting.gif";
            description.ServiceDescription = "This application makes it possible to create SMS surveys or SMS voting. You can define upt to 20 keywords, and the software will count which keyword received how many votes. A keyword is the first word in the SMS message. More information: <a href='https://sms-server.example/index.php?owpn=2596'>https://sms-server.example/index.php?owpn=2596</a>";
            description.ServiceDescriptionShort = "An interactive SMS vote with up to 20 keywords.";
            description.ServiceGroup = "Incoming SMS message processing and autoresponding services";
            description.LicenceName = "VOT";
            return description;
        }

        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("Keywords", true, true);
            SmsServer.RegisterMenuItem("Results", true, true);
        }

        /// <summary>
        /// The names must match the strings registered in RegisterMenuItems. An unrecognised name
        /// gets an empty string.
        /// </summary>
        public override object OnMenuItemClick(string menuItemName)
        {
            switch (menuItemName)
            {
                case "Keywords":
                    return GetFormWithSettings();

                case "Results":
                    return DisplayResults();
            }

            return "";
        }

        /// <summary>
        /// Saves the posted values to keywords.txt, then applies them to the live fields. The
        /// returned form therefore shows the settings that were just stored.
        /// </summary>
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "Keywords")
            {
                SmsServer.SaveForm(ConfigFormName, configFileName, postData);
                SetConfigData(postData);

                return GetFormWithSettings();
            }

            return "";
        }

        private Hashtable GetFormWithSettings()
        {
            Hashtable configData = GetConfigData();
            configData.Add("formName", ConfigFormName);
            return configData;
        }

        /// <summary>
        /// Main logic of the program: This method is called every time a new
        /// message arrives.
        /// </summary>
        /// <param name="sms">sms that arrived</param>
        /// <param name="responseSms">the sms to be sent as a reponse</param>
        /// <returns>true if a message has to be sent back in response, false otherwise</returns>
        public override bool OnMessageReceviedSendResponse(OzApplicationSMS sms, out OzApplicationSMS responseSms)
        {
            responseSms = new OzApplicationSMS();
            responseSms.Receiver = sms.Sender;

            // GetKeywordIndex matches case-insensitively. For example, "yes" matches a configured
            // "Yes", and the vote is written to KEY_YES.txt.
            string keyWord = sms.GetKeyWord();
            // Removing CR and LF keeps each message on exactly one line, so the line counts in
            // DisplayResults equal message counts.
            string smsContents = sms.ToString().Trim().Replace("\r", "").Replace("\n", "");

            if (GetKeywordIndex(keyWord) > -1)
            {
                // DisplayResults reads the file named after the upper-cased keyword.
                string fileName = configDir + Path.DirectorySeparatorChar + "KEY_" + keyWord.ToUpper() + ".txt";
                AddToFile(fileName, smsContents);
                // Setting responseSms to null means no reply object exists, so a valid vote is
                // counted without sending an answer.
                responseSms = null;
            }
            else
            {
                string fileName = configDir + Path.DirectorySeparatorChar + "KEY_UNKNOWN.txt";
                AddToFile(fileName, smsContents);
                // A null keyword also reaches this branch, because GetKeywordIndex returns -1 for
                // null.
                SmsServer.Log("ERROR: Unknown keyword '" + keyWord + "' in message " + sms);
                responseSms.MessageData = unkownKeywordMessage;
            }

            string allIncomingFileName = configDir + Path.DirectorySeparatorChar + "ALLINCOMING.txt";
            AddToFile(allIncomingFileName, smsContents);

            // This returns true for every message, but only the unknown-keyword branch answers.
            return true;
        }

        /// <summary>
        /// Appends one line in UTF-16 and creates the file if it is missing. A write failure is
        /// logged and swallowed, so the remaining files are still written and the message is still
        /// handled.
        /// </summary>
        private void AddToFile(string fileName, string line)
        {
            try
            {
                using (StreamWriter outputFile = new StreamWriter(fileName, true, System.Text.Encoding.Unicode))
                {
                    outputFile.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                SmsServer.Log("Cannot write file " + fileName + ". " + ex.Message);
            }
        }

        private string DisplayResults()
        {
            string functionReturnValue = "";
            // Slots 0 to 19 follow the Keywords slots, and slot 20 counts unknown keywords. The
            // total includes slot 20.
            var counts = new int[21];
            int total = 0;
            try
            {
                int maxCount = 0;
                for (int i = 0; i < 21; i++)
                {
                    string keyWord;
                    if (i == 20)
                    {
                        keyWord = "UNKNOWN";
                    }
                    else if (Keywords[i] == null)
                    {
                        // Any null slot means SetConfigData has never run, so nothing is counted
                        // and this text is shown instead of the table.
                        return "You need to configre keywords first!";
                    }
                    else
                    {
                        keyWord = Keywords[i].ToUpper();
                    }

                    string fileName = configDir + Path.DirectorySeparatorChar + "KEY_" + keyWord + ".txt";
                    FileInfo file = new FileInfo(fileName);
                    if (file.Exists)
                    {
                        using (StreamReader inputFile = new StreamReader(fileName))
                        {
                            // WriteLine ends every line with a newline, so the split leaves one
                            // empty trailing element that the subtraction removes. For example,
                            // "a\r\nb\r\n" splits into "a\r", "b\r" and "", giving 3 - 1 = 2
                            // votes. An empty file gives 1 - 1 = 0.
                            string[] lines = inputFile.ReadToEnd().Split('\n');
                            counts[i] = lines.Length - 1;
                        }
                    }
                    else
                    {
                        counts[i] = 0;
                    }
                    if (counts[i] > maxCount)
                    {
                        maxCount = counts[i];
                    }
                    total += counts[i];
                }

                var result = new StringBuilder();
                result.Append("<center><br>");
                result.Append("<FONT style='font-size:16px;font-weight:bold;font-color=#ef57dd'>Results for the voting</FONT><br><br>");
                result.Append("<TABLE BORDER=1>");
                result.Append("<TR BGCOLOR=#185E8F><TD width=200 class=captiontitlebold>Keyword</TD><TD class=captiontitlebold>Votes</TD></TR>");
                for (int i = 0; i < 20; i++)
                {
                    // Empty slots are left out of the table, but their counts, which come from
                    // KEY_.txt, still go into the total. The first loop has already ruled out null
                    // here.
                    if (Keywords[i].Length > 0)
                    {
                        result.Append("<TR><TD>");
                        result.Append(Keywords[i]);
                        result.Append("</TD><TD>");
                        result.Append(counts[i]);
                        result.Append("</TD></TR>");
                    }
                }
                result.Append("<TR bgcolor=#cecece><TD>Invalid keyword</TD><TD>" + counts[20] + "</TD></TR>");
                result.Append("<TR bgcolor=#ceceef><TD><b>Total</b></TD><TD><b>" + total + "</b></TD></TR>");
                result.Append("</TABLE>");
                functionReturnValue = result.ToString();
            }
            catch (Exception ex)
            {
                // Any exception while reading or building the table replaces the whole page with
                // this message.
                functionReturnValue = "Cannot display voting results. Reason: " + ex.Message;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Returns the first slot whose keyword equals the argument ignoring case, so if a keyword
        /// appears twice, the lower slot wins. Empty or null slots never match, and -1 means no
        /// match or a null argument.
        /// </summary>
        public int GetKeywordIndex(string keyword)
        {
            for (int i = 0; i < 20; i++)
            {
                if (keyword != null && Keywords[i] != null && Keywords[i].Length > 0 && Keywords[i].ToUpper() == keyword.ToUpper())
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A null or missing value becomes "". A non-string value makes the cast throw.
        /// </summary>
        private static string GetString(Object o)
        {
            return (string)(o ?? "");
        }
    }
}
