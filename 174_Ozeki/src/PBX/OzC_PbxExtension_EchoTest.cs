/*
 * Acts as a PBX echo-test extension that replies to text messages and echoes incoming calls back
 * to the caller. Each incoming call gets a handler chosen from the configured EchoTestType: a
 * record-and-play handler for RecordAndPlay and a real-time echo handler otherwise. Live handlers
 * are kept in a list guarded by a lock object, and each handler removes itself through its
 * Completed event. Both the list and the lock are created in PerformInitLoadedOrCreated3, so that
 * must run before any call arrives.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.VoIP;
using System.Runtime.Serialization;
using Ozeki.Media;

namespace Ozeki.PBX
{
    /// <summary>
    /// Class is used for EchoSound test. If call is recieved it will be answered and said back. 
	/// </summary>
    [OzA_NiceTypeName("Echo test")]
    [OzA_Icon("oz-echo-test-extension.svg")]
    [OzA_Description("Echo / sound test is an extension which can be called when other extensions want to check their phone line.", DescriptionTitle = "PBX Services", Order = -1000)]
    [OzA_FormHeader(DescriptionLabel = "Please specify the general settings of the echo test.")]
    [DataContract(Name = "OzC_PbxExtension_EchoTest", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_EchoTest : OzC_PbxExtension_Service, IExtension
	{
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_PbxExtension_EchoTest();
        }

        public OzConf_C_PbxExtension_EchoTest configEcho
        {
            get
            {
                // The as cast yields null when Config holds another type, and OnCalled would then
                // fail when it reads EchoTestType.
                return Config as OzConf_C_PbxExtension_EchoTest;
            }
        }

        protected override IExtensionBase CreateExtension()
        {
            // The object itself serves as the extension, since it implements IExtension.
            return this;
        }

        private List<IEchoCallHandler> callHandlers;
        private object _sync;

        private void initExtension()
        {
            _sync = new object();
            callHandlers = new List<IEchoCallHandler>();
        }

        public override void OnMessageReceived(Message message)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "Mesage received: " + message);
            string answer = String.Format("This is an echo response sent by '{0}' echo extension. Your original message was '{1}'.", this.ExtensionID, message.Content);
            Message answerMsg = new Message(this, message.Sender, answer);
            // No reply is sent when the message came from this same extension, so the extension
            // does not answer its own messages.
            if (message.Source.ExtensionID != ExtensionID)
            {
                message.Source.OnMessageReceived(answerMsg);
            }
        }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "OnCalled.");
            lock (_sync)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Incoming call received. Caller ID: " + call.DialInfo.CallerID);
                IEchoCallHandler handler;
                if (configEcho.EchoTestType == OzEchoTestType.RecordAndPlay)
                {
                    handler = new OzRecordAndPlayCallHandler(call, callParams.SessionIds.SessionId, this);
                }
                else
                {
                    handler = new OzRealTimeEchoSoundCallHandler(call);
                }
                // Keeping the handler in the list holds a reference to it for the life of the
                // call. Subscribing inside the lock means HandlerCompleted, which takes the same
                // lock, cannot remove the handler before it has been added.
                callHandlers.Add(handler);
                handler.Completed += HandlerCompleted;
            }            
        }

        private void HandlerCompleted(object sender, EventArgs e)
        {
            IEchoCallHandler handler = (IEchoCallHandler)sender;
            lock (_sync)
            {
                // Unsubscribing before removal drops the remaining links between this extension
                // and the finished handler.
                handler.Completed -= HandlerCompleted;
                callHandlers.Remove(handler);
            }
        }

        public OzC_PbxExtension_EchoTest()
        {
        }

        public OzC_PbxExtension_EchoTest(string phoneNumber)
            : base(phoneNumber)
        {
        }

        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            initExtension();
        }

    }
}
