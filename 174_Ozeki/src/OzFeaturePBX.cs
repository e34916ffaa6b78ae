using System;
using System.IO;

namespace Ozeki
{
	///	<summary>
	///	The PBX dynamic OM feature.
	///	</summary>
	[OzA_NiceTypeName("PBX")]
	public class OzFeaturePBX : OzFeature
	{
		private static OzFeaturePBX _instance = null;
		private static readonly object _sync = new object();

		/// <summary>
		/// Category used for logging SIP transport events.
		/// </summary>
		public OzLogSource LogSourceSIPTransport;

		/// <summary>
		/// Category used for logging PBX Session events.
		/// </summary>
		public OzLogSource LogSourcePBXSessions;

		/// <summary>
		/// Category used for logging PBX CallManager events.
		/// </summary>
		public OzLogSource LogSourcePBXCallManager;

		protected override void DoInitialize()
		{
			// The call manager the API's call commands (ListActiveCalls ...) read is there before
			// the first extension installs the PBX service; the PBX takes it when it is built.
			Ozeki.PBX.OzPbxCallManager.CreateInstance(new Ozeki.Common.DependencyContainer());
		} // DoInitialize

		protected override void DoStart()
		{
			// The providers loaded from the data folder replace those registered before them.
			registerAuthenticationProvider();
			Ozeki.PBX.OzPbxServiceInstaller.Instance.Start();
			// The IVR extension's Help tab lists the API commands registered by now and their examples.
			OzFeatureBackground.Instance.Run("OzFeaturePBX/LoadApiHelp", OzJobClass.Computation, new Action(OzGPC_Api_Help.LoadTypes));
		} // DoStart

		protected override void DoStop()
		{
			Ozeki.PBX.OzPbxServiceInstaller.Instance.Stop();
		} // DoStop

		public static OzFeaturePBX Instance
		{
			get
			{
				// Double-checked creation under a lock, so concurrent first access builds only one
				// feature and sets up logging once.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzFeaturePBX();
						}
					}
				}
				return _instance;
			}
		} // Instance

		private OzFeaturePBX()
		{
			// Logging is set up in the constructor, so log sources exist before initialization,
			// start or type registration run.
			setupLogging();
		}

		protected override OzFeature[] DoGetDependencies()
		{
			// These features are listed as dependencies, including the call factory, configurator,
			// HTTP API and servers the PBX relies on.
			return new OzFeature[] {
				OzFeatureAuthentication.Instance,
				Ozeki.PBX.OzFeaturePbxCallFactory.Instance,
				Ozeki.PBX.OzFeaturePbxConfigurator.Instance,
				OzFeatureHttpApi.Instance,
				OzFeatureServers.Instance
			};
		} // DoGetDependencies

		/// <summary>
		/// Does the registration of the the PBX types
		/// </summary>
		protected override void DoRegisterTypes()
		{
			// The authentication provider is registered before extension types.
			registerAuthenticationProvider();
			registerExtensionTypes();
		} // DoRegisterTypes		

		#region Register authentication

		/// <summary>
		/// Registers the OzAuthenticationProviderSIP authentication provider type,
		/// and the SIP Authentication Provider protected item.
		/// </summary>
		protected void registerAuthenticationProvider()
		{
			OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(Ozeki.PBX.OzAuthenticationProviderSIP));

			// Adds the SIP provider only when none exists yet, so repeated registration never
			// creates a second protected provider.
			var query = OzAuthenticationProviderManager.Instance.Select();
			var authProviderSIP = query.Where(x => x is Ozeki.PBX.OzAuthenticationProviderSIP);
			if (1 > authProviderSIP.Length)
			{
				var sipProvider = new Ozeki.PBX.OzAuthenticationProviderSIP();
				OzAuthenticationProviderManager.Instance.Add(sipProvider);
				OzAuthenticationProviderManager.Instance.AddProtectedItem(sipProvider);
			} // if
		} // registerAuthenticationProvider

		#endregion

		#region Register PBX types

		/// <summary>
		/// Registers the PBX extension types.
		/// First, registers constraint classes for the extension manager.
		/// Then registers the various PBX extension classes.
		/// Finally registers a network user authentication provider .
		/// </summary>
		protected void registerExtensionTypes()
		{
			// Constraints are added before any extension type is registered, so every extension
			// kind is covered by duplicate-number rejection and number locking.
			OzConnectionManager.Instance.AddConstraint(new Ozeki.PBX.OzConstraint_RejectDuplicateExtensionNumbers());
			OzConnectionManager.Instance.AddConstraint(new Ozeki.PBX.OzConstraint_LockExtensionNumber());


			// The base extension type gets its selector before its subtypes are registered under
			// it.
			OzEntityDescription.Create(typeof(Ozeki.PBX.OzC_PbxExtension)).TypeSelector = typeof(Ozeki.PBX.OzGPC_TypeSelector_PbxExtension);

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtension>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_SipPhone));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtension>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtensionApp));

			// Application extensions form a second level: ring groups, queues, voice menus,
			// voicemail, conference rooms and echo test register under this type, not the base
			// one.
			OzEntityDescription.Create(typeof(Ozeki.PBX.OzC_PbxExtensionApp)).TypeSelector = typeof(Ozeki.PBX.OzGPC_TypeSelector_PbxExtensionApp);

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_RingGroup));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_CallQueue));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_Ivr));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_Voicemail));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_ConferenceRoom));

			OzTypeSelector_Reg<Ozeki.PBX.OzC_PbxExtensionApp>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_EchoTest));

			// Runs after all extension kinds are registered.
			Ozeki.PBX.OzC_AnyPbxExtension.CreateAnyPbxExtension();

			OzTypeSelector_Reg<OzC_VoIP>.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension));

			// Voice menu extensions are also registered as network user types for authentication.
			OzAuthenticationProviderNetworkUser.RegisterType(typeof(Ozeki.PBX.OzC_PbxExtension_Ivr));

			// Command registration runs last, after every extension type is known.
			RegisterApiCommands();
		} // registerExtensionTypes

		/// <summary>
		/// Registers all PBX command factories.
		/// </summary>
		private void RegisterApiCommands()
		{
			// Commands needing custom parsing use factories; the rest are added by type and all
			// run on the PBX executor.
			OzApi_Commands.Instance.Add(new CallCommandFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.UserInputCommandFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.ReceivedAlarmNotificationFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.ArrayCommandFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.ForeachCommandFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.OzApi_RequestCommandFactory());
			OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.WaitForMsgCommandFactory());

			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Var), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_SendSms), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_SendEmail), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Speak), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Play), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Hangup), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Delay), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Reject), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Record), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_BlindTransfer), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_GoTo), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Route), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_CallSetup), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_SendDtmf), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_ForwardCall), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_AttendedTransfer), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Hold), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Unhold), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_ListActiveCalls), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Exit), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_Beep), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_DeleteFile), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_MoveFile), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_ListExtensionTypes), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_ListExtensions), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_ListCallHistory), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_SendAlarmNotification), OzApi_ExecutePbx.Instance);
			OzApi_Commands.AddCommand(typeof(Ozeki.OzML.Commands.OzApi_Command_SendMsg), OzApi_ExecutePbx.Instance);
		} // RegisterApiCommands

		#endregion

		#region Logging

		/// <summary>
		/// Sets up the various logging categories and targets for the Pbx feature.
		/// </summary>
		private void setupLogging()
		{
			// The main PBX source must exist first, because the sub-loggers report attach failures
			// to it.
			base.M.LogSource = OzLogSource.Create("PBX");

			// Each source writes its own file under the PBX folder: PBX, SIP, Sessions and
			// CallManager.
			OzLogConsumerFile.CreateLogFile(base.LogSource, Path.Combine("PBX", "PBX"));

			// Every PBX source is kept out of the system log and goes only to its own file.
			OzSystemLogger.ExcludeFromSyslog(base.LogSource);

			// A boot marker separates runs within the same file.
			OzLogger.Log(base.LogSource, LogLevel.Information, "--------------- Boot --------------------");
			
			setupLogginSipTransport();
			setupLogginPBXSessions();
			setupLogginPBXCallManager();
		}

		/// <summary>
		/// Sets up the various logging categories and targets for the SIP Transport.
		/// </summary>
		private void setupLogginSipTransport()
		{
			LogSourceSIPTransport = OzLogSource.Create("SIP.TransportLayer");
			OzLogConsumerFile.CreateLogFile(LogSourceSIPTransport, Path.Combine("PBX", "SIP"));

			OzSystemLogger.ExcludeFromSyslog(LogSourceSIPTransport);

			OzLogger.Log(LogSourceSIPTransport, LogLevel.Information, "--------------- Boot --------------------");
			
			attachSIPLogger();
		}

		private void attachSIPLogger()
		{
			// An attach failure is logged and swallowed so the feature can still be constructed.
			try
			{
				Ozeki.Common.Logger.Attach(new Ozeki.Common.OzLoggerSipTransport(LogSourceSIPTransport));
				// Open is called after each attach, so it runs again when the session logger is
				// attached.
				Ozeki.Common.Logger.Open();
				
			}
			catch (Exception e)
			{
				OzLogger.Log(base.LogSource, LogLevel.Error, "Could not setup SIP Transport logger. " + e.Message);
			}			
		}

		/// <summary>
		/// Sets up the various logging categories and targets for the PBX Sessions.
		/// </summary>
		private void setupLogginPBXSessions()
		{
			LogSourcePBXSessions = OzLogSource.Create("PBX.Session");
			OzLogConsumerFile.CreateLogFile(LogSourcePBXSessions, Path.Combine("PBX", "Sessions"));

			OzSystemLogger.ExcludeFromSyslog(LogSourcePBXSessions);

			OzLogger.Log(LogSourcePBXSessions, LogLevel.Information, "--------------- Boot --------------------");

			attachPBXSessionLogger();
		}

		private void attachPBXSessionLogger()
		{
			try
			{
				Ozeki.Common.Logger.Attach(new Ozeki.Common.OzLoggerPBXSessions(LogSourcePBXSessions));
				Ozeki.Common.Logger.Open();

			}
			catch (Exception e)
			{
				OzLogger.Log(base.LogSource, LogLevel.Error, "Could not setup PBX Session logger. " + e.Message);
			}
		}

		/// <summary>
		/// Sets up the various logging categories and targets for the PBX CallManager.
		/// </summary>
		private void setupLogginPBXCallManager()
		{
			// Call manager logging only gets a file; no logger is attached to it.
			LogSourcePBXCallManager = OzLogSource.Create("PBX.CallManager");
			OzLogConsumerFile.CreateLogFile(LogSourcePBXCallManager, Path.Combine("PBX", "CallManager"));

			OzSystemLogger.ExcludeFromSyslog(LogSourcePBXCallManager);

			OzLogger.Log(LogSourcePBXCallManager, LogLevel.Information, "--------------- Boot --------------------");
		}

		#endregion

	} // OzFeaturePBX
} // Ozeki
