/*
 * Event type for webpage views. Whenever InitLoadedOrCreated runs, it replaces the default T with
 * OzBusinessEvent_WebPageView, so the hub builds that class for these events.
 */
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Webpage view", ShortName = "Webpage")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This business event type happens on a webpage")]
    [DataContract(Name = "OzBusinessEventType", Namespace = "Ozeki")]
	public class OzBusinessEventType_WebPageView : OzBusinessEventType
	{
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            T = typeof(OzBusinessEvent_WebPageView);
        }
    }
}
