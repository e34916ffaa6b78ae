/*
 * Singleton message connection that turns business events into running business procedures. In
 * forwards a message to the registered procedure it is addressed to; otherwise it treats the
 * message text as an event name. HandleBusinessEvent then builds an event of the matching type and
 * stores it. It creates one procedure for each procedure type whose TriggerEvent equals that name,
 * registers them all and executes each. AddBusiness fills the event type, procedure type and
 * trigger managers from a business. Instance finds the hub in the connection manager, or else
 * creates, adds and starts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The business hub is responsible for dispatching business events.
    /// </summary>
	[OzA_NiceTypeName("Business hub", ShortName = "Business")]
	[OzA_Description("The business hub is responsible for dispatching business events.")]
	[OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("User_TypeIcon.svg")]
	[DataContract(Name = "OzBusinessHub", Namespace = "Ozeki")]
    public class OzBusinessHub : OzC
    {
        public const string BusinessHubID = "BusinessHub";
        /// <summary>
        /// Stays null until the first AddBusiness call creates it.
        /// </summary>
        OzItemManager<OzBusiness> Businesses;

        /// <summary>
        /// Creates the procedures to be launched by finding procedure types that are triggered by the specified business event.
        /// Returns the business procedure objects to be launched.
        /// </summary>
        /// <param name="businessEvent">Business event to look for business procedures to start.</param>
        /// <returns>Business procedures to launch.</returns>
        public List<OzBusinessProcedure> CreateBusinessProcedures(OzBusinessEvent businessEvent)
        {
            var procedures = new List<OzBusinessProcedure>();
            
            // Procedure types match by exact string equality between their TriggerEvent and the
            // event Name; an event that matches none yields an empty list.
            var businessProcedureTypes = OzBusinessProcedureTypeManager.Instance.Select().Where(x => x.TriggerEvent == businessEvent.Name).Query();

            foreach (var businessProcedureType in businessProcedureTypes)
            {
                var businessProcedure = businessProcedureType.CreateBusinessProcedureInstance();
                // Passes the procedure type's Name and then its TriggerEvent, and the log name
                // holds them in that order.
                setupLoggingForBusinessProcedure(businessProcedure, businessProcedureType.Name, businessProcedureType.TriggerEvent);

                // All procedures created for one event share this same context object, so a change
                // made by one is seen by the others.
                businessProcedure.Context = businessEvent.Context;

                procedures.Add(businessProcedure);
            }

            return procedures;
        }

        void setupLoggingForBusinessProcedure(OzBusinessProcedure businessProcedure, string eventTypeID, string procedureTypeID)
        {
            // For a procedure type Welcome triggered by event Chat, the name is BP_, then the hub
            // ID, then the file-name forms of Welcome and Chat, joined by underscores.
            string logName = "BP_" + ID + "_" + eventTypeID.ToFileName() + "_" + procedureTypeID.ToFileName();
            businessProcedure.M.LogSource = OzLogSource.Create(logName);
            // Entries from this source are excluded from the system log.
            OzSystemLogger.ExcludeFromSyslog(businessProcedure.M.LogSource);
            // The file consumer is created for the procedure's own log source.
            OzLogConsumerFile.CreateLogFile(businessProcedure.M.LogSource, Path.Combine("BusinessProcedures", logName.ToFileName()));
            OzLogger.Log(businessProcedure.M.LogSource, LogLevel.Error, "Business procedure triggered " + logName);
        }


        protected override void CreatePowers()
        {
            // Adds the config and event log powers before the base class creates its own.
            base.CreatePower(typeof(OzPowerConfig));
            base.CreatePower(typeof(OzPowerEventLog));
            base.CreatePowers();
        }

        public override string CreateName(Type t)
        {
            return BusinessHubID;
        }

        public void AddBusiness(OzBusiness item)
        {
            // Makes sure a hub is registered in the connection manager, with its handlers started,
            // before the business's types are added; the returned hub is not used.
            FindOrCreateBusinessHub();
            
            // Event types, procedure types and triggers go into their singleton managers in that
            // order.
            var types = item.RegisterBusinessEventTypes();
            OzBusinessEventTypeManager.Instance.Add(types);
            
            var procedureTypes = item.RegisterBusinessProcedureTypes();
            OzBusinessProcedureTypeManager.Instance.Add(procedureTypes);
            
            var triggers = item.RegisterBusinessProcedureTriggers();
            OzBusinessEventListener.Instance.Add(triggers);

            if (Businesses == null) Businesses = new OzItemManager<OzBusiness>();
            Businesses.Add(item);
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // A message addressed to a registered procedure is forwarded and is not also tested as
            // a start message. Every path returns OK, whatever the checks found.
            if (isDestinedForBusinessProcedure(task.Message))
            {
                return OzProcResult.OK;
            }

            if (isBusinessProcedureStartMessage(task.Message))
            {
                return OzProcResult.OK;
            }

            return OzProcResult.OK;
        }

        private bool isDestinedForBusinessProcedure(OzMessage message)
        {
            if (!OzBusinessProcedureManager.Instance.ContainsKey(message.ToAddress))
            {
                return false;
            }
            
            var businessProcedure = OzBusinessProcedureManager.Instance[message.ToAddress];
            var businessProcedureAsIOzMessaging = businessProcedure as IOzMessaging;
                
            // A procedure without IOzMessaging only gets an error logged, yet true is returned, so
            // the message still counts as handled.
            if (businessProcedureAsIOzMessaging == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "This business procedure does not accept messages: " + businessProcedure);
                return true;
            }
                
            string errorMessage;
            businessProcedureAsIOzMessaging.SendData(message, out errorMessage);

            return true;
        }

        private bool isBusinessProcedureStartMessage(OzMessage message)
        {
            List<OzBusinessEventType> bets;

            var businessProcedureTypes = OzBusinessProcedureTypeManager.Instance.Select().Where(x => x.TriggerEvent == message.Text).Query();
            
            foreach (var businessProcedureType in businessProcedureTypes)
            {
                // This lookup depends only on the message text and not on the loop variable, so
                // the first pass decides the outcome.
                bets = OzBusinessEventTypeManager.Instance.Select().Where(x => x.Name == message.Text).Query();
                
                // Returns false only when some procedure type waits for this text but no event
                // type has that name. With no waiting procedure type the loop is skipped, and true
                // is returned without starting anything.
                if ( bets.Count == 0 )
                {
                    return false;
                }
                // Calls once for the event. The call starts every procedure for the event, so the
                // loop stops after it.
                HandleBusinessEvent(bets[0], message);
                break;
                
            }
            return true;
        }

        public void HandleBusinessEvent(OzBusinessEventType businessEventType, OzMessage msg)
        {
            // The message text becomes the event Name, which CreateBusinessProcedures compares
            // with TriggerEvent.
            var name = msg.Text;

            if (businessEventType == null)
            {
                OzLogger.Log(LogSource, LogLevel.Notice, "Unknown business event triggered. Business event: " + name + ". Request: " + msg);
                return;
            }

            // T needs a public parameterless constructor and must derive from OzBusinessEvent;
            // otherwise either the creation call or the next line fails.
            var businessEvent = Activator.CreateInstance(businessEventType.T) as OzBusinessEvent;

            // TypeID is the name in the OzA_NiceTypeName attribute of the event type's class, for
            // example Chat message for OzBusinessEventType_ChatMessage.
            businessEvent.TypeID = OzA_NiceTypeName.Get(businessEventType.GetType()).Name;
            businessEvent.Name = name;
            businessEvent.Context = new OzContext_Message(msg);

            HandleBusinessEvent(businessEvent);
        }

        /// <summary>
        /// Receives a business event, spawns any associated, registered business procedure and starts executing it.
        /// </summary>
        public void HandleBusinessEvent(OzBusinessEvent businessEvent)
        {
            // The event is logged and stored before any procedures are created, so it is recorded
            // even when no procedure matches.
            logBusinessEvent(businessEvent);

            var businessProcedures = CreateBusinessProcedures(businessEvent);

            // All procedures are registered before any of them runs, so
            // isDestinedForBusinessProcedure can find them while they execute.
            OzBusinessProcedureManager.Instance.Add(businessProcedures);
            foreach (var businessProcedure in businessProcedures)
            {
                businessProcedure.Execute();
            }
        }

        private void logBusinessEvent(OzBusinessEvent businessEvent)
        {
            OzLogger.Log(LogSource, LogLevel.Notice, "Business event: " + businessEvent);
            // Adds the event to the event manager, which persists events under BusinessEvents.
            OzBusinessEventManager.Instance.Add(businessEvent);
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Files;
        }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.AcceptAll; }
        }

        static readonly object _sync = new object();
        static OzBusinessHub _instance;

        /// <summary>
        /// Returns the current instance of the business hub. Creates the object if not created yet.
        /// </summary>
        public static OzBusinessHub Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            // FindOrCreateBusinessHub takes the _sync lock again; C# locks are
                            // reentrant on the same thread, so this nesting does not deadlock.
                            _instance = FindOrCreateBusinessHub();
                        }
                    }
                }
                return _instance;
            }
        }

        public static OzBusinessHub FindOrCreateBusinessHub()
        {
            lock (_sync)
            {
                _instance = OzConnectionManager.Instance[BusinessHubID + "@localhost"] as OzBusinessHub;
                if (_instance == null)
                {
                    // A new hub is added and its handlers started only when no hub was found.
                    _instance = new OzBusinessHub();
                    OzConnectionManager.Instance.Add(_instance);
                    startEventHandler();
                }
            }

            return _instance;
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // Only a freshly created hub logs and starts the handlers; any other create action
            // returns at once.
            if (createAction != OzCreateAction.Created) return;

            OzLogger.Log(LogSource, LogLevel.Error, "Starting business hub");

            startEventHandler();
        }

        private static void startEventHandler()
        {
            // Both Start calls queue background jobs and return without waiting.
            OzBusinessEventHandlerManager.Instance.Start();
            OzBusinessEventListener.Instance.Start();
        }
    }
}
