using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Script connection: compiles and starts the configured script on connect and hands every
	/// non-system incoming message to it.
	/// </summary>
	[OzA_NiceTypeName("C# script")]
	[OzA_Icon("ASPNetCSTypeIcon.svg", Mini16x16 = "ASPNetCSMiniIcon.svg")]
	[OzA_Description(
		DescriptionTitle = "Incoming SMS message processing and autoresponding services",
		Description = "You may write a script, that allows you to run C# .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.",
		Order = 90)]
	[OzA_FormHeader(
		DescriptionLabel = "You may write a script, that allows you to run C# .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.")]
	[DataContract(
		Name = "OzC_ASP_CSharp",
		Namespace = "Ozeki")]
	public class OzC_ASP_CSharp : OzC_ASP_Net, ISolvaVexExecutor
	{
		private const string Desc = "You may write a script, that allows you to run C# .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.";

		private SolvaVexExecutorOzeki _codeExecutor;

		/// <summary>
		/// Overridden by the Visual Basic subclass; the executor, the guide and the editor syntax
		/// all follow this value.
		/// </summary>
		public virtual OzCompilerType GetCompilerType()
		{
			return OzCompilerType.CSharp;
		}

		[OzA_Form("Help", TabPage = "Help", Order = 1001, Type = typeof(OzGPC_Container), Label = "")]
		public OzGPC Help
		{
			get
			{
				return GetHelpGPC();
			}
		}

		#region CodeExecutor

		/// <summary>
		/// Initializes the code executor instance.
		/// </summary>
		private void initCodeExecutor()
		{
			// Drops any previous executor first so a reconnect never leaves two executors with
			// handlers attached.
			disposeCodeExecutor();

			_codeExecutor = new SolvaVexExecutorOzeki(this);
			_codeExecutor.CompilerType = GetCompilerType();
			// Executor log output goes to this connection's log source.
			_codeExecutor.LogSourceRef = base.LogSource;
			_codeExecutor.OnCompileStarted += _codeExecutor_OnCompileStarted;
			_codeExecutor.OnDisplayErrors += _codeExecutor_OnDisplayErrors;
			_codeExecutor.OnDisplayResults += _codeExecutor_OnDisplayResults;
		}

		/// <summary>
		/// Executes the current script.
		/// </summary>
		/// <returns><c>true</c> if the scrip was successfully executed, <c>false</c> otherwise.</returns>
		private bool runCodeExecutor()
		{
			if (_codeExecutor == null)
			{
				return false;
			}

			// Compile errors arrive through OnDisplayErrors and are logged there; here only their
			// presence matters.
			var script = ConnectionConfig.Script;

			List<string> errors = null;
			_codeExecutor.Compile(script, string.Empty, out errors);
			//if we get any errors we cannot run the code 
			if (errors != null && errors.Count > 0)
			{
				return false;
			}

			_codeExecutor.Run(script);
			return true;
		}

		/// <summary>
		/// Disposes the code executor instance.
		/// </summary>
		private void disposeCodeExecutor()
		{
			if(_codeExecutor == null)
			{
				return;
			}

			// Handlers are detached before Stop so late events from the stopped executor do not
			// reach this connection.
			_codeExecutor.OnCompileStarted -= _codeExecutor_OnCompileStarted;
			_codeExecutor.OnDisplayErrors -= _codeExecutor_OnDisplayErrors;
			_codeExecutor.OnDisplayResults -= _codeExecutor_OnDisplayResults;

			_codeExecutor.Stop();
			_codeExecutor = null;
		}

		/// <summary>
		/// Invoked when new results are available from the executor.
		/// </summary>
		/// <param name="sender">Originator of the call.</param>
		/// <param name="e">Results items to log..</param>
		private void _codeExecutor_OnDisplayResults(object sender, OzEventArgs<List<string>> e)
		{
			foreach (var result in e.Item)
			{
				LogCommunicationEvent(result);
			}
		}

		/// <summary>
		/// Invoked when there was an error in the executor.
		/// </summary>
		/// <param name="sender">Originator of the call.</param>
		/// <param name="e">The errors to log.</param>
		private void _codeExecutor_OnDisplayErrors(object sender, OzEventArgs<List<string>> e)
		{
			foreach (var error in e.Item)
			{
				OzLogger.Log(base.LogSource, LogLevel.Error, error);
			}
		}

		/// <summary>
		/// Invoked when the code executor started a new compile operation.
		/// </summary>
		/// <param name="sender">Originator of the call.</param>
		/// <param name="e">Empty</param>
		private void _codeExecutor_OnCompileStarted(object sender, EventArgs e)
		{
			LogCommunicationEvent("Compile started");
		}
		#endregion
		
		#region ISolvaVexExecutor

		/// <summary>
		/// Send a message to the specified Connection, Thread, Contact or Address.
		/// Additional <see cref="OzMessage.Tags">Tags</see> can optionally be specified.
		/// </summary>
		/// <param name="connection">The connection to send the message with.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="tags">Tags to send with the message to the connection.</param>
		/// <returns>The id of the message send.</returns>
		public string Send(string connection, string message, Dictionary<string, string> tags = null)
		{
			// Only connection and text are set; the recipient address is left to whatever the
			// target connection does with the message.
			var msg = new OzMessage
			{
				ToConnection = connection,
				Text = message
			};

			if (tags != null)
			{
				msg.Tags.AddTag(tags);
			}

			return SendMessage(msg);
		}

		private void LogCommunicationEvent(string message)
		{
			// Compile notices and script results are logged only when communication logging is
			// enabled; errors are always logged.
			if (!CanLogCommunication)
			{
				return;
			}

			OzLogger.Log(this.LogSource, LogLevel.Debug, message);
		}

		/// <summary>
		/// Tries to send an SMS message to the given destination. It may return with a
		/// <see cref="OzError">message delivery error</see>.
		/// </summary>
		/// <param name="msg"> The message to send out.
		///  The <see cref="OzMessage.ToConnection">ToConnection</see>,
		/// <see cref="OzMessage.ToAddress">ToAddress</see>,
		/// and <see cref="OzMessage.Text">Text</see> properties must be set.</param>
		/// <returns> The ID of the message. It can be used later, for instance to cancel the message.</returns>
		/// <exception cref="OzEInvalidArg">Invalid argument.</exception>
		public string SendMessage(OzMessage msg)
		{
			// Delivery is queued on the main thread, so the returned ID is available before the
			// message has actually gone out.
			RunOnMainThreadAsync("OzC_ASP_CSharp/SendMessage", () =>
			{
				Msg.Out(msg);
			});
			return msg.ID;
		}

		/// <summary>
		/// Write messages to the systemlog of Ozeki NG.
		/// </summary>
		/// <param name="message">Log file or console message.</param>
		public void Log(string message)
		{
			OzLogger.Log(this.LogSource, LogLevel.Debug, message);
		}

		#endregion
		#region OzC_MessagingUnit abstract overrides

		/// <summary>
		/// Contains the script to execute when a message arrives.
		/// </summary>
		[OzA_Form("ConnectionConfig")]
		public OzConf_C_ASP_CSharp ConnectionConfig
		{
			get
			{
				// Null if the config is not this type; callers such as runCodeExecutor assume
				// CreateDefaultConfig set it.
				return this.Config as OzConf_C_ASP_CSharp;
			}
		}

		protected override void CreateDefaultConfig()
		{
			Config = new OzConf_C_ASP_CSharp();
		}

		/// <summary>
		/// Order matters: the executor must be built before compiling, and Connected is reported
		/// only when the script compiled.
		/// </summary>
		protected override void PerformConnect()
		{
			initCodeExecutor();
			
			if(!runCodeExecutor())
			{
				CallOnDisconnected();
				return;
			}

			CallOnConnected();
		}

		protected override void PerformDisconnect()
		{
			disposeCodeExecutor();

			CallOnDisconnected();
		}

		public override OzGPC GetHelpGPC()
		{
			// Help follows the subclass's compiler type, so the Visual Basic connection shows
			// Visual Basic samples.
			return new OzGPC_HtmlInclude(new OzGPC_ASP_CSharp_Help(GetCompilerType()));
		}

		#endregion

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			// System messages are accepted here and neither reach the script nor go through base
			// processing.
			if (task.Message.IsSystemMessage())
			{
				return OzProcResult.Accepted;
			}

			processMessage(task);
			return base.In(task);
		}

		#region Message processing

		/// <summary>
		/// Messages arriving while the executor is absent, for example after disconnect, are
		/// silently skipped.
		/// </summary>
		private void processMessage(OzMessageDeliveryTask task)
		{
			if (_codeExecutor == null)
			{
				return;
			}

			// A forked copy goes to the script so it works on its own message while base.In
			// continues with the original task.
			var taskCopy = task.Fork();

			//Pass the message testing the code executor
			RunOnMainThreadAsync("OzC_ASP_CSharp/processMessage", () =>
			{
				_codeExecutor.OnMessageReceived(taskCopy.Message);
			});
		}
		#endregion
	}
}
