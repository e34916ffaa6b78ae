/*
 * Appends log lines to one file through a single UTF-8 writer that is opened lazily and flushed
 * after each line. Once the file passes the size limit, it is rotated into numbered copies. All
 * writer use goes through _sync, so Log, rotation, Open and DoClose never overlap. CreateLogFile
 * builds the config from a file name and registers a consumer with OzSystemLogger for the source,
 * reusing the one FindConsumer returns.
 */
using System;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Writes each log message as one line (OzLogMessage.ToString) to the file of its
    /// configuration, and rotates the file when it grows over the configured size.
    /// </summary>
    [Serializable]
    public class OzLogConsumerFile : OzLogConsumer, IDisposable
    {
        /// <summary>
        /// Guards _writer; Log, rotate, Open and DoClose all run under it.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// The writer is not serialized, so it is null after deserialization and Log reopens it.
        /// </summary>
        [NonSerialized]
        private StreamWriter _writer;

        public OzLogConsumerFileConfig ConfigOfLogConsumerFile
        {
            get { return (OzLogConsumerFileConfig)Config; }
        }

        public OzLogConsumerFile(OzLogConsumerFileConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// Creates (or finds the existing) consumer of the file and registers it for the source.
        /// A name without extension gets ".txt".
        /// </summary>
        public static OzLogConsumerFile CreateLogFile(OzLogSource logSource, string fileName)
        {
            // For example, "server" becomes "server.txt", while "server.log" is kept as it is.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName += ".txt";

            var config = new OzLogConsumerFileConfig(fileName);
            if (!OzSystemLogger.FindConsumer(logSource, config, out var consumer))
                consumer = new OzLogConsumerFile(config);

            OzSystemLogger.RegisterLogConsumer(logSource, consumer);
            return consumer;
        }

        protected override void Open()
        {
            lock (_sync)
            {
                openWriter();
            }
        }

        protected override void Log(OzLogMessage logEntry)
        {
            lock (_sync)
            {
                if (_writer == null)
                    openWriter();

                _writer.WriteLine(logEntry.ToString());

                // A limit of zero or less falls back to the default; for example, 1024 KB gives
                // 1,048,576 bytes. The check runs after the write, so the file can pass the limit
                // by one line before it rotates.
                long maxBytes = (ConfigOfLogConsumerFile.LogMaxFileSizeKB > 0
                    ? ConfigOfLogConsumerFile.LogMaxFileSizeKB
                    : OzLogConsumerFileConfig.DefaultLogMaxFileSizeKB) * 1024L;
                if (_writer.BaseStream.Length > maxBytes)
                    rotate();
            }
        }

        protected override void DoClose()
        {
            lock (_sync)
            {
                closeWriter();
            }
        }

        public override void Dispose()
        {
            Close();
        }

        private void openWriter()
        {
            if (_writer != null)
                return;

            var path = ConfigOfLogConsumerFile.LogFilePath;
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            // Append keeps earlier lines across restarts. The share flags let other processes
            // read, write or delete the file while it is open.
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            // No BOM is written, so appending to an existing file adds no marker in the middle.
            // AutoFlush empties the writer's buffer after each line, so BaseStream.Length counts
            // it when Log checks the size.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        private void closeWriter()
        {
            if (_writer == null)
                return;

            try
            {
                _writer.Dispose();
            }
            catch
            {
                // The file may be gone already
            }
            // Cleared even if Dispose threw, so the next openWriter creates a new writer.
            _writer = null;
        }

        /// <summary>
        /// Name.txt becomes Name.1.txt, Name.1.txt becomes Name.2.txt ... the oldest is dropped.
        /// </summary>
        private void rotate()
        {
            // The file is closed first so that it can be moved or deleted.
            closeWriter();

            var path = ConfigOfLogConsumerFile.LogFilePath;
            var dir = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            int history = ConfigOfLogConsumerFile.LogHistoryCount;
            Func<int, string> numbered = i => Path.Combine(dir, name + "." + i + ext);

            // With no history, the full file is deleted and a fresh one is started.
            if (history <= 0)
            {
                File.Delete(path);
            }
            else
            {
                // Drops the oldest copy first so the shift below has room. For example, with
                // history 3: Name.3 is deleted, Name.2 becomes Name.3, Name.1 becomes Name.2, and
                // Name becomes Name.1.
                File.Delete(numbered(history));
                for (int i = history - 1; i >= 1; i--)
                {
                    if (File.Exists(numbered(i)))
                        File.Move(numbered(i), numbered(i + 1));
                }
                File.Move(path, numbered(1));
            }

            // Reopens at the configured path, which is now a new, empty file.
            openWriter();
        }
    }
}
