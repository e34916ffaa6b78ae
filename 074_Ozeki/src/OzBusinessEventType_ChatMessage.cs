/*
 * Event type for received chat messages, registered under its nice type name. Whenever
 * InitLoadedOrCreated runs, it resets T, the event class the hub instantiates for this type.
 */
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat message", ShortName = "Chat")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This business event type happens when a chat message is received")]
    [DataContract(Name = "OzBusinessEventType", Namespace = "Ozeki")]
	public class OzBusinessEventType_ChatMessage : OzBusinessEventType
	{
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            T = typeof(OzBusinessEvent_WebPageView);
        }
    }
}
