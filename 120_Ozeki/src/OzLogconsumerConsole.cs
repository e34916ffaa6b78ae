using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Ozeki
{
	// Console

	/// <inheritdoc cref='OzConf_LogConsumer' />
	[Serializable]
	[DataContract(Name="OzConf_LogConsumer", Namespace = "Ozeki")]
	public class OzConf_LogConsumer : OzConf
	{
		/// <summary>
		/// Number of LogEntries that are stored in the memory.
		/// </summary>
		[DataMember]public int LogCacheSize;

		/// <inheritdoc cref='OzConf_LogConsumer' />
		public OzConf_LogConsumer()
		{
			// By default 100 entries are kept in memory and logging is enabled.
			LogCacheSize = 100;
			CanLog = true;
		}

		/// <summary>
		/// Enable logging.
		/// </summary>
		[DataMember]
		[OzA_Form("CanLog", Label = "", Type = typeof(OzGPC_CheckBox), Order = 0, GroupBox = "Log level",
			TabPage = "Advanced",
			Description =
				"A detailed log can help in understanding how the system works. It is alsu useful to help solve problems if they occur.",
			After = "Enable logging")]
		public bool CanLog {
			get;
			set;
		}
	}

	/// <inheritdoc cref='OzLogConsumerConsoleConfig' />
	[Serializable]
	[DataContract(Name="OzLogConsumerConsoleConfig", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Console log settings")]
    [OzA_Icon("OzLogConsumerConsoleConfig_icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup the console log consumer.", GroupBoxWidth ="500px")]
	public class OzLogConsumerConsoleConfig : OzConf_LogConsumer
	{
		/// <inheritdoc cref='OzLogConsumerConsoleConfig' />
		public OzLogConsumerConsoleConfig()
		{
		  // Initialize sets the default name "Console". The named constructor overwrites it
		  // afterwards.
		  Initialize();
		}

		/// <inheritdoc cref='OzLogConsumerConsoleConfig' />
		public OzLogConsumerConsoleConfig(string name)
		{
		  Initialize();
		  Name = name;
		}
		private void Initialize()
		{
			Name = "Console";
		}
		public override int GetHashCode()
		{
		  // The hash combines the base hash with Name, so two configs that differ only in name
		  // hash differently.
		  return CyneTraStrings.CombineHashCodes(new[] { base.GetHashCode(), Name.GetHashCode() });
		}
		/// <returns><see cref='string'/> representation of the class.</returns>
		public override string ToString()
		{
		  // Config names show up with a "Console: " prefix, and the consumer's ToString uses the
		  // same text.
		  return "Console: " + Name;
		}
	}

	// Console

	/// <inheritdoc cref='OzLogConsumerConsole' />
	[Serializable]
	public class OzLogConsumerConsole: OzLogConsumer, IDisposable
	{
		/// <inheritdoc cref='OzLogConsumerConsoleConfig' />
		public OzLogConsumerConsoleConfig ConfigOfLogConsumerConsole { get { return (OzLogConsumerConsoleConfig)Config; } }
        public event Action<string> OnLogToConsole;

        /// <summary>
        /// Passes the LogEntry to the OnLogToConsole event.
        /// </summary>
        protected override void Log(OzLogMessage logEntry)
        {
            var logMessage = logEntry.ToString();
            // Nothing is written here. Output reaches only the subscribers of OnLogToConsole, and
            // when there are none the entry is dropped.
            OnLogToConsole?.Invoke(logMessage);
        }

        /// <returns><see cref='string'/> representation of the class.</returns>
        public override string ToString()
		{
		  return Config.ToString();
		}


        /// <summary>
        /// Create and register a console log consumer with OzLogConsumerConsoleConfig.
        /// </summary>
        /// <param name="logSource">Log source object.</param>
        public static OzLogConsumerConsole CreateConsoleLog(OzLogSource logSource)
		{
			// The consumer is registered right away. The caller only needs to subscribe to
			// OnLogToConsole.
			var console = new OzLogConsumerConsole(new OzLogConsumerConsoleConfig());
			OzSystemLogger.RegisterLogConsumer(logSource, console);
			return console;
		}

		/// <summary>
		/// Create and register a console log consumer with OzLogConsumerConsoleConfig.
		/// </summary>
		/// <param name="logSource">Log source object.</param>
		/// <param name="name">The identifier (name) of the new log consumer.</param>
		public static OzLogConsumerConsole CreateConsoleLog(OzLogSource logSource, string name)
		{
			// Same as the single-argument overload, with the given name replacing the default
			// "Console".
			var console = new OzLogConsumerConsole(new OzLogConsumerConsoleConfig(name));
			OzSystemLogger.RegisterLogConsumer(logSource, console);
			return console;
		}

		/// <summary>
		/// Unused method of base class.
		/// </summary>
		protected override void Open()
		{
		}
		/// <summary>
		/// Unused method of base class.
		/// </summary>
		protected override void DoClose()
		{
		}

        /// <summary>
        /// Invokes the reset of the base class.
        /// </summary>
        protected override void DoReset()
        {
            base.DoReset();
        }


        /// <inheritdoc cref='OzLogConsumerConsole'/>
        public OzLogConsumerConsole()
			: this(new OzLogConsumerConsoleConfig()) {}
		/// <inheritdoc cref='OzLogConsumerConsole'/>
		public OzLogConsumerConsole(OzLogConsumerConsoleConfig config)
			: base (config){}
		/// <inheritdoc cref='OzLogConsumerConsole.Init(string, OzConf_LogConsumer)'/>
		protected override void Init(string name, OzConf_LogConsumer configuration)
		{
			base.Init(name, configuration);
		}

        ///<inheritdoc cref='IDisposable.Dispose()'/>
        ~OzLogConsumerConsole()
        {
            // The finalizer runs the full Dispose path, so base disposal and Close also run if no
            // one disposed the object.
            Dispose();
        }
        /// <inheritdoc cref="IDisposable.Dispose()"/>
        public override void Dispose()
        {
            // Base disposal runs before Close.
            base.Dispose();
            Close();
        }
    }

}
