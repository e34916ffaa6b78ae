using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Ozeki
{
    /// <summary>
    /// Messages as text files: every poll, each file in the outbox folder is read, its messages are
    /// sent and the file is removed; a message routed to the connection is written into the inbox
    /// folder, and the messages it sent into the sent, not sent and delivered folders as their
    /// results come back. The file format decides how a file holds its messages.
    /// </summary>
    [OzA_NiceTypeName("Text files", ShortName = "Text files")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [OzA_FormHeader(DescriptionLabel = "Messages are exchanged as text files: files written into the outbox folder are sent, incoming messages are saved into the inbox folder.")]
    [OzA_Description(Description = "Send messages by writing text files into a folder and receive incoming messages as files.", DescriptionTitle = "Application interfaces", Order = 51)]
    [System.Runtime.Serialization.DataContract(Name = "OzC_TxtFiles", Namespace = "Ozeki")]
    public class OzC_TxtFiles : OzC_Poll, IOzSMSApplication
    {
        /// <summary>
        /// The tag that names the file a message was read from; the list formats write its
        /// results into a file of the same name.
        /// </summary>
        public const string TAG_FileName = "FileName";

        static OzC_TxtFiles()
        {
            // The formats this connection reads and writes itself are offered in the format combo.
            OzTextFile_ExportProvider.RegisterExportType(OzTextFile_ExportFormat.NewLineSeparated);
            OzTextFile_ExportProvider.RegisterExportType(OzTextFile_ExportFormat.SingleRowWithDelimiters);
        }

        private OzConfigOfC_TxtFiles ConfigOfTxtFiles
        {
            get { return Config as OzConfigOfC_TxtFiles; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfC_TxtFiles();
        }

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        #region connect

        protected override void PerformConnect()
        {
            var c = ConfigOfTxtFiles;
            foreach (var dir in new[] { c.DirInbox, c.DirOutbox, c.DirSent, c.DirNotSent, c.DirDelivered })
                ZenbeNex.CreateDir(dir);
            DoConnect();
        }

        /// <summary>
        /// The folders are in place: the connection is up and the polling engine starts reading
        /// the outbox.
        /// </summary>
        protected void DoConnect()
        {
            CallOnConnected();
        }

        #endregion

        #region outgoing: files of the outbox

        protected override void PollSend()
        {
            var c = ConfigOfTxtFiles;
            try
            {
                foreach (var fileInfo in new DirectoryInfo(c.DirOutbox).GetFiles())
                    sendFile(fileInfo, c.FileFormat, fileEncoding(c.Encoding));
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process outbox directory '" + c.DirOutbox + "'. " + e.Message);
            }
        }

        /// <summary>
        /// Sends the messages of one outbox file and removes the file. A file that is still being
        /// written (a ".lock" file stands beside it, or it is the lock file) is left for the next
        /// poll; a file whose messages cannot be read is left in place and logged.
        /// </summary>
        protected void sendFile(FileInfo fileInfo, OzTextFile_ExportFormat format, Encoding encoding)
        {
            if (fileInfo.Name.EndsWith(".lock", StringComparison.OrdinalIgnoreCase) || File.Exists(fileInfo.FullName + ".lock"))
                return;

            List<OzMessage> messages;
            try
            {
                messages = readMessages(fileInfo.FullName, format, encoding);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not read messages from '" + fileInfo.FullName + "'. " + ex.Message);
                return;
            }
            if (messages == null)
                return;

            string sender = (Config as OzConf_C_PollingWithSender)?.AdvancedSender?.SenderAddress;
            foreach (var message in messages)
            {
                if (string.IsNullOrEmpty(message.FromAddress) && !string.IsNullOrEmpty(sender))
                    message.FromAddress = sender;
                message.Tags.AddTag(TAG_FileName, fileInfo.Name);
                OzLogger.Log(LogSource, LogLevel.Info, "Sending message to " + message.ToAddress + " from file " + fileInfo.Name + ".");
                Msg.Out(message);
            }
            ZenbeNex.DeleteFile(fileInfo.FullName);
        }

        /// <summary>
        /// The messages a file holds in the given format; null (and a log line) when the format
        /// has no reader.
        /// </summary>
        private List<OzMessage> readMessages(string path, OzTextFile_ExportFormat format, Encoding encoding)
        {
            switch (format)
            {
                case OzTextFile_ExportFormat.NewLineSeparated:
                case OzTextFile_ExportFormat.Text:
                case OzTextFile_ExportFormat.Simple:
                case OzTextFile_ExportFormat.SML:
                    return readNewLineSeparated(File.ReadAllText(path, encoding));
                case OzTextFile_ExportFormat.SingleRowWithDelimiters:
                case OzTextFile_ExportFormat.List:
                    return File.ReadAllLines(path, encoding).Select(readRowWithDelimiters).Where(m => m != null).ToList();
                case OzTextFile_ExportFormat.Csv:
                    return File.ReadAllLines(path, encoding).Select(readCsvRow).Where(m => m != null).ToList();
                case OzTextFile_ExportFormat.Xml:
                    return XDocument.Load(path).Descendants("message")
                        .Select(x => new OzMessage((string)x.Element("from"), (string)x.Element("to"), (string)x.Element("text") ?? ""))
                        .ToList();
            }

            var provider = OzTextFile_ExportProvider.GetFormatProvider(format);
            if (provider == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "No reader for the file format " + OzA_NiceTypeName.Get(format) + ". File: " + path);
                return null;
            }
            return provider.ImportMessages(path, null);
        }

        /// <summary>
        /// The recipient on the first line, the text on the lines after it: "+36201234567\nHello".
        /// </summary>
        private static List<OzMessage> readNewLineSeparated(string content)
        {
            var result = new List<OzMessage>();
            content = content.TrimEnd('\r', '\n');
            int end = content.IndexOf('\n');
            if (end < 0)
                return result;
            string to = content.Substring(0, end).Trim();
            string text = content.Substring(end + 1).Replace("\r\n", "\n");
            if (to.Length > 0)
                result.Add(new OzMessage(null, to, text));
            return result;
        }

        /// <summary>
        /// "+36201234567;Hello" (';', ',' or a tab after the recipient); an empty row is no message.
        /// </summary>
        private static OzMessage readRowWithDelimiters(string row)
        {
            int i = row.IndexOfAny(new[] { ';', ',', '\t' });
            if (i <= 0)
                return null;
            return new OzMessage(null, row.Substring(0, i).Trim(), row.Substring(i + 1));
        }

        /// <summary>
        /// "recipient","text" with doubled quotes inside quoted values.
        /// </summary>
        private static OzMessage readCsvRow(string row)
        {
            var values = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < row.Length; i++)
            {
                char ch = row[i];
                if (quoted && ch == '"' && i + 1 < row.Length && row[i + 1] == '"') { value.Append('"'); i++; }
                else if (ch == '"') quoted = !quoted;
                else if (ch == ',' && !quoted) { values.Add(value.ToString()); value.Clear(); }
                else value.Append(ch);
            }
            values.Add(value.ToString());
            if (values.Count < 2 || values[0].Trim().Length == 0)
                return null;
            return new OzMessage(null, values[0].Trim(), values[1]);
        }

        #endregion

        #region incoming and results: files of the inbox, sent, not sent and delivered folders

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
                return OzProcResult.Processed;
            if (writeMessage(task, ConfigOfTxtFiles.DirInbox, true))
                return OzProcResult.Processed;
            return OzProcResult.Ignored;
        }

        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            writeMessage(task, ConfigOfTxtFiles.DirSent, false);
        }

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            writeMessage(task, ConfigOfTxtFiles.DirNotSent, false);
        }

        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            writeMessage(task, ConfigOfTxtFiles.DirDelivered, false);
        }

        private bool writeMessage(OzMessageDeliveryTask task, string dir, bool incoming)
        {
            var c = ConfigOfTxtFiles;
            var encoding = fileEncoding(c.Encoding);
            string id = CyneTraStrings.ToFileName(task.Message.ID);
            try
            {
                switch (c.FileFormat)
                {
                    case OzTextFile_ExportFormat.SingleRowWithDelimiters:
                    case OzTextFile_ExportFormat.List:
                        ProcessSendResult_File(task, dir, incoming, encoding, FileMode.Append, determineFileNameBasedOnTag, "inbox.sml", writeFile_List);
                        break;
                    case OzTextFile_ExportFormat.Csv:
                        ProcessSendResult_File(task, dir, incoming, encoding, FileMode.Append, determineFileNameBasedOnTag, "inbox.csv", writeFile_CSV);
                        break;
                    case OzTextFile_ExportFormat.Xml:
                        writeFile_XML(dir, task.Message, incoming);
                        break;
                    case OzTextFile_ExportFormat.Sap:
                        ProcessSendResult_File(task, dir, incoming, encoding, FileMode.Create, determineFileNameBasedOnTag, id + ".sap", writeFile_Sap);
                        break;
                    case OzTextFile_ExportFormat.Atf:
                        ProcessSendResult_File(task, dir, incoming, encoding, FileMode.Create, determineFileNameBasedOnTag, id + ".atf", writeFile_Atf);
                        break;
                    case OzTextFile_ExportFormat.Kal:
                        writeFile_Kal(dir, task.Message, incoming);
                        break;
                    case OzTextFile_ExportFormat.Xlsx:
                        WriteFile_XLSX(dir, task.Message, incoming);
                        break;
                    default:
                        ProcessSendResult_File(task, dir, incoming, encoding, FileMode.Create, determineFileNameSimple, id, writeFile_Simple);
                        break;
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not write message '" + task.Message.ToString() + "' into '" + dir + "'. " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the message into a file of the folder: the file is named by determineFileName
        /// from the default name, opened in the given mode (Create: one file per message, Append:
        /// one file for many) and written by the writer.
        /// </summary>
        protected void ProcessSendResult_File(OzMessageDeliveryTask task, string dir, bool incoming, Encoding encoding, FileMode mode,
            Func<OzMessage, string, string> determineFileName, string defaultFileName, Action<StreamWriter, OzMessage, bool> writer)
        {
            Directory.CreateDirectory(dir);
            string fileName = determineFileName(task.Message, defaultFileName);
            using (var stream = new FileStream(Path.Combine(dir, fileName), mode, FileAccess.Write))
            using (var streamWriter = new StreamWriter(stream, encoding))
            {
                writer(streamWriter, task.Message, incoming);
            }
        }

        protected static string determineFileNameSimple(OzMessage message, string defaultFileName)
        {
            return defaultFileName;
        }

        /// <summary>
        /// A message read from a file carries that file's name: its results go into a file of the
        /// same name. Other messages go into the default file.
        /// </summary>
        protected static string determineFileNameBasedOnTag(OzMessage message, string defaultFileName)
        {
            string fileName;
            if (message.Tags.TryGetTag(TAG_FileName, out fileName) && !string.IsNullOrEmpty(fileName) && fileName == Path.GetFileName(fileName))
                return fileName;
            return defaultFileName;
        }

        /// <summary>
        /// The other party: the sender of an incoming message, the recipient of a sent one.
        /// </summary>
        private static string address(OzMessage message, bool incoming)
        {
            return (incoming ? message.FromAddress : message.ToAddress) ?? "";
        }

        /// <summary>
        /// The address on the first line, the text on the lines after it.
        /// </summary>
        protected static void writeFile_Simple(StreamWriter writer, OzMessage message, bool incoming)
        {
            writer.Write(address(message, incoming) + "\n" + (message.Text ?? ""));
        }

        /// <summary>
        /// One row: the address, ';' and the text on one line.
        /// </summary>
        protected static void writeFile_List(StreamWriter writer, OzMessage message, bool incoming)
        {
            writer.Write(address(message, incoming) + ";" + oneLine(message.Text) + "\n");
        }

        protected static void writeFile_CSV(StreamWriter writer, OzMessage message, bool incoming)
        {
            writer.Write(csv(address(message, incoming)) + "," + csv(message.Text) + "\n");
        }

        protected static void writeFile_Sap(StreamWriter writer, OzMessage message, bool incoming)
        {
            writeWithProvider(OzTextFile_ExportFormat.Sap, writer, message);
        }

        protected static void writeFile_Atf(StreamWriter writer, OzMessage message, bool incoming)
        {
            writeWithProvider(OzTextFile_ExportFormat.Atf, writer, message);
        }

        protected void writeFile_XML(string dir, OzMessage message, bool incoming)
        {
            Directory.CreateDirectory(dir);
            new XDocument(new XElement("message",
                new XElement("id", message.ID ?? ""),
                new XElement("from", message.FromAddress ?? ""),
                new XElement("to", message.ToAddress ?? ""),
                new XElement("text", message.Text ?? ""),
                new XElement("date", (incoming ? message.ReceivedDate : message.CreateDate).ToString("s"))))
                .Save(Path.Combine(dir, CyneTraStrings.ToFileName(message.ID) + ".xml"));
        }

        protected void writeFile_Kal(string dir, OzMessage message, bool incoming)
        {
            exportWithProvider(OzTextFile_ExportFormat.Kal, Path.Combine(dir, CyneTraStrings.ToFileName(message.ID) + ".kal"), message);
        }

        protected void WriteFile_XLSX(string dir, OzMessage message, bool incoming)
        {
            exportWithProvider(OzTextFile_ExportFormat.Xlsx, Path.Combine(dir, CyneTraStrings.ToFileName(message.ID) + ".xlsx"), message);
        }

        /// <summary>
        /// The formats whose layout the export framework's registered provider knows: the provider
        /// writes the file; without a provider nothing is written.
        /// </summary>
        private static void exportWithProvider(OzTextFile_ExportFormat format, string path, OzMessage message)
        {
            var provider = OzTextFile_ExportProvider.GetFormatProvider(format);
            if (provider == null)
                throw new NotSupportedException("No writer for the file format " + OzA_NiceTypeName.Get(format) + ".");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string log;
            if (!provider.ExportMessage(path, message, null, out log))
                throw new IOException(log);
        }

        /// <summary>
        /// The provider writes the message into a file of its own, whose text goes into the file
        /// being written.
        /// </summary>
        private static void writeWithProvider(OzTextFile_ExportFormat format, StreamWriter writer, OzMessage message)
        {
            string temp = Path.GetTempFileName();
            try
            {
                exportWithProvider(format, temp, message);
                writer.Write(File.ReadAllText(temp));
            }
            finally
            {
                File.Delete(temp);
            }
        }

        private static string oneLine(string text)
        {
            return (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        private static string csv(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        #endregion

        /// <summary>
        /// The encoding of the setting's name ("utf_8" is "utf-8"); "Default" and names the
        /// runtime does not know give the system default.
        /// </summary>
        private static Encoding fileEncoding(OzCharSetFileEncoding setting)
        {
            string name = setting.ToString();
            if (name == "Default")
                return Encoding.Default;
            try
            {
                return Encoding.GetEncoding(name.Replace('_', '-'));
            }
            catch
            {
                return Encoding.Default;
            }
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerFolderList));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
        }
    }
}
