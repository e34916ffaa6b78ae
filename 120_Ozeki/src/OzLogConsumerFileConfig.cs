using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Where a file log consumer writes: LogFilename (it may hold sub folders, e.g.
    /// Features/Name.txt) under LogDirectory (the Logs folder of the data directory by default).
    /// A file bigger than LogMaxFileSizeKB is rotated to Name.1.txt .. Name.N.txt, N being
    /// LogHistoryCount.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLogConsumerFileConfig", Namespace = "Ozeki")]
    public class OzLogConsumerFileConfig : OzConf_LogConsumer
    {
        public const int DefaultLogMaxFileSizeKB = 8000;
        public const int DefaultLogHistoryCount = 8;

        [DataMember]
        public string LogDirectory { get; set; }

        [DataMember]
        public string LogFilename { get; set; }

        [DataMember]
        public int LogMaxFileSizeKB { get; set; }

        [DataMember]
        public int LogHistoryCount { get; set; }

        public string LogFilePath
        {
            get
            {
                var dir = string.IsNullOrEmpty(LogDirectory) ? DefaultLogDirectory : LogDirectory;
                return Path.Combine(dir, LogFilename ?? string.Empty);
            }
        }

        public static string DefaultLogDirectory
        {
            get { return Path.Combine(ZenbeNex.DataDir, "Logs"); }
        }

        public OzLogConsumerFileConfig() : this("Log.txt")
        {
        }

        public OzLogConsumerFileConfig(string logFilename)
        {
            Name = logFilename;
            LogFilename = logFilename;
            LogDirectory = DefaultLogDirectory;
            LogMaxFileSizeKB = DefaultLogMaxFileSizeKB;
            LogHistoryCount = DefaultLogHistoryCount;
        }

        public override string ToString()
        {
            return "File: " + LogFilePath;
        }
    }
}
