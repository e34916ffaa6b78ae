/*
 * Implements the callbacks an application module makes into its host. Menu registrations, pages,
 * log lines and outgoing messages are printed, and pages, log lines and sent messages are also
 * kept in public lists for the caller to inspect. Each instance gets its own configuration folder
 * under the temp directory, named by the instance id. Form data is stored in ozHashtable files:
 * the Form overloads flatten named controls into a name-to-string table and back, with check boxes
 * stored as on and off. ParseMessages turns brace-delimited lines into message objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CyneTra;
using ozApplicationAPI;

namespace LegacyHost
{
    /// <summary>
    /// The host's side of the application API: what an application calls back. Messages the
    /// application sends are printed and kept.
    /// </summary>
    public class HostApplication : IApplication
    {
        private readonly string configDir;
        /// <summary>
        /// Counts generated ids from 1 for each instance, so the first message sent without an id
        /// becomes "app-1".
        /// </summary>
        private int nextId;

        /// <summary>
        /// SendMessage adds under a lock on the list itself, and readers on other threads should
        /// take the same lock.
        /// </summary>
        public readonly List<OzApplicationSMS> Sent = new List<OzApplicationSMS>();
        public readonly List<string> Pages = new List<string>();
        public readonly string InstanceId;

        public HostApplication(string instanceId)
        {
            InstanceId = instanceId;
            // This is the same path HostConnection uses for InstanceDir, so a connection and an
            // application with one instance id share the folder. CreateDirectory leaves an
            // existing folder as it is.
            configDir = Path.Combine(Path.GetTempPath(), "LegacyHost", instanceId);
            Directory.CreateDirectory(configDir);
        }

        public void RegisterMenuItem(string name, bool menuItemFormHandleEnabled, bool configurable)
        {
            Program.Print("MENU ITEM " + name);
        }

        public void UnRegisterMenuItem(string menuItemName)
        {
        }

        public string GetConfigDir()
        {
            return configDir;
        }

        public void LoadForm(string formName, string fileName, out Hashtable formData)
        {
            ozHashtable data = new ozHashtable();
            string error = "";
            // A missing file gives an empty table instead of null, and the error text from Load is
            // not passed on.
            if (File.Exists(fileName))
                data.Load(fileName, ref error);
            formData = data;
        }

        public void SaveForm(string formName, string fileName, Hashtable formData)
        {
            string error;
            new ozHashtable(formData).Save(fileName, out error);
        }

        /// <summary>
        /// The form's controls are kept by name: their text, or on/off for check boxes.
        /// </summary>
        public void LoadForm(Form form, string fileName)
        {
            Hashtable data;
            LoadForm(form.Name, fileName, out data);
            FillForm(form, data);
        }

        /// <summary>
        /// Puts posted values into the form's controls, matched by name in any letter case, as a
        /// form post does before the module reads or saves its form.
        /// </summary>
        public static void FillForm(Form form, Hashtable data)
        {
            // This copy ignores letter case, so a posted key "USER" fills a control named "user".
            Hashtable byName = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry e in data)
                byName[e.Key.ToString()] = e.Value;
            foreach (Control c in AllControls(form))
            {
                if (!byName.ContainsKey(c.Name))
                    continue;
                // A value that is not a string throws InvalidCastException.
                string value = (string)byName[c.Name];
                if (c is CheckBox)
                    ((CheckBox)c).Checked = value == "on";
                else
                    c.Text = value;
            }
        }

        public void SaveForm(Form form, string fileName)
        {
            Hashtable data = new Hashtable();
            foreach (Control c in AllControls(form))
            {
                // Only check boxes, text boxes and combo boxes are written. FillForm would still
                // set the Text of other named controls, such as labels, if their key were present.
                if (c is CheckBox)
                    data[c.Name] = ((CheckBox)c).Checked ? "on" : "off";
                else if (c is TextBoxBase || c is ComboBox)
                    data[c.Name] = c.Text;
            }
            SaveForm(form.Name, fileName, data);
        }

        /// <summary>
        /// Walks depth first with the parent before its children. Unnamed controls are not
        /// returned, but their children are still visited.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (!string.IsNullOrEmpty(c.Name))
                    yield return c;
                foreach (Control child in AllControls(c))
                    yield return child;
            }
        }

        /// <summary>
        /// Prints and keeps what a menu item shows.
        /// </summary>
        public void ShowPage(string menu, object page)
        {
            Program.Print("PAGE " + menu + Environment.NewLine + page);
            // A page that is not a string is printed through ToString but stored as null.
            Pages.Add(page as string);
        }

        public readonly List<string> Logged = new List<string>();

        public void Log(string message)
        {
            Program.Print("APP LOG " + message);
            lock (Logged)
                Logged.Add(message);
        }

        public bool CanLogMsgs => true;
        public bool CanLogComm => true;

        public string SendMessage(OzApplicationSMS sms)
        {
            // The generated id is written into the caller's message, so the caller sees the same
            // id that is returned.
            if (string.IsNullOrEmpty(sms.MessageId))
                sms.MessageId = "app-" + (++nextId);
            Program.Print("APP SENDS " + sms.MessageId + " from " + sms.Sender + " to " + sms.Receiver + ": " + sms.MessageData);
            lock (Sent)
                Sent.Add(sms);
            return sms.MessageId;
        }

        /// <summary>
        /// One message per line: {type}{sender}{operator}{recipient}{text}.
        /// </summary>
        public void ParseMessages(string text, ref OzApplicationSMS[] messages)
        {
            List<OzApplicationSMS> list = new List<OzApplicationSMS>();
            foreach (string line in (text ?? "").Split('\n'))
            {
                // Takes the text of every {...} group in order, so a field cannot contain "}". A
                // line with fewer than five groups is skipped, and groups after the fifth are
                // ignored. For "{T}{a}{op}{b}{hi}" the type is T and the text is hi.
                MatchCollection fields = Regex.Matches(line, @"\{([^}]*)\}");
                if (fields.Count < 5)
                    continue;
                list.Add(new OzApplicationSMS
                {
                    MessageType = fields[0].Groups[1].Value,
                    Sender = fields[1].Groups[1].Value,
                    OperatorNames = fields[2].Groups[1].Value,
                    Receiver = fields[3].Groups[1].Value,
                    MessageData = fields[4].Groups[1].Value
                });
            }
            messages = list.ToArray();
        }
    }
}
