/*
 * Serves as the call queue extension itself. Each incoming call gets its own group call handler,
 * which is kept in a concurrent list until it raises its completion event and is removed. When
 * asked for the main call behind a member's call, it asks each live handler in turn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Ozeki.Common;
using Ozeki.Media;
using static Ozeki.OzA;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Call queue")]
    [OzA_Icon("oz-callqueue-extension.svg")]
    [OzA_Description("Call queue is a group of extensions (agents) which can be called, and if all the agents are busy, the call is added to a queue until an agent will be free.", DescriptionTitle = "Standard Extensions", Order = -1000)]
    [OzA_FormHeader(DescriptionLabel = "Please specify the general settings of the call queue.")]
    [DataContract(Name = "OzC_PbxExtension_CallQueue", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_CallQueue : OzC_PbxExtension_Service, IExtension, IExtensionBase
    {
        
        /// <summary>
        /// One handler per call that is still in the queue.
        /// </summary>
        private ConcurrentList<OzCallQueueGroupCallHandler> callHandlers;
        private object sync;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_PbxExtension_CallQueue();
        }

        public OzConf_C_PbxExtension_CallQueue ConfigOfCallQueue
        {
            get
            {
                // Null if Config holds a different configuration type.
                return Config as OzConf_C_PbxExtension_CallQueue;
            }
        }

        protected override IExtensionBase CreateExtension()
        {
            return this;
        }

        public List<string> Members
        {
            get
            {
               // Returns a copy, so callers can change it without altering the stored
               // configuration list.
               return new List<string>(ConfigOfCallQueue.MemberIDs);
            }
        }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            lock (sync)
            {
                // Creating the handler is what puts the caller in the queue, because its
                // constructor starts the wait timer and subscribes to the call's state.
                var handler = new OzCallQueueGroupCallHandler(call, this, this.LogSource, ConfigOfCallQueue);
                callHandlers.Add(handler);
                handler.OnCompleted += HandlerCompleted;
            }
        }

        public ICall GetMainCall(ICall call)
        {
            // The first handler that recognises the call wins; null means no queued call owns it.
            foreach (var handler in callHandlers)
            {
                var mainCall = handler.GetFirstRingGroupCall(call);
                if (mainCall != null)
                {
                    return mainCall;
                }
            }
            return null;
        }

        private void HandlerCompleted(object sender, EventArgs e)
        {
            var ownerCallHandler = sender as OzCallQueueGroupCallHandler;
            if (ownerCallHandler == null)
            {
                return;
            }
            // Detaching and removing the finished handler drops every reference this extension
            // keeps to it.
            ownerCallHandler.OnCompleted -= HandlerCompleted;
            callHandlers.TryRemove(ownerCallHandler);
        }

        public OzC_PbxExtension_CallQueue()
        {

        }
        public OzC_PbxExtension_CallQueue(string phoneNumber) : base(phoneNumber)
        {
        }

        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // Both fields are created here rather than in a constructor, so this initialisation
            // must run before any call reaches OnCalled.
            sync = new object();
            callHandlers = new ConcurrentList<OzCallQueueGroupCallHandler>();
        }
    }
}
