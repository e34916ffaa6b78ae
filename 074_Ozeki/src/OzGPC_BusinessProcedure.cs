/*
 * Page component that starts a named business event when it is rendered for a session. It checks
 * that the event type named by BusinessEventTrigger exists, registers itself for websocket
 * updates, stores itself in the session, and sends the event name to the business hub over the
 * session's connection. OzPowerBusiness_WebProcedureHost handles the replies: it finds this
 * component through that session entry and replaces its content. Every path ends in the base
 * rendering.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_BusinessProcedure : OzGPC_Container
    {
        public string BusinessEventTrigger;

        public void OnMessageceived(OzMessage msg)
        {
        }

        public void SendMessage()
        {
        }

        public OzGPC_BusinessProcedure()
        {
            LogSourceGPC = OzBusinessHub.Instance.LogSource;
    }

        /// <summary>
        /// When OzGPC_BusinessProcedure is ingited the BusinessEventTrigger string defines a business event type, which must be defined.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Without a session there is no connection to send through, so the component renders
            // unchanged.
            if (r.Session == null)
            {
                base.IndexB(r);
                return;
            }

            //Checking if we should try to connect to a C in order to trigger the event.
            if (string.IsNullOrEmpty(BusinessEventTrigger))
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Warning, "No business event is defined for OzGPC_BusinessProcedure. Request: "+r.Context.Request.RawUrl);
                base.IndexB(r);
                return;
            }

            //Checking if the business event type exists.
            var matchingEventTypes = OzBusinessEventTypeManager.Instance.Select()
                .Where(x => x.Name == this.BusinessEventTrigger)
                .Query();

            // The match only decides whether to send; the message carries the event name, not the
            // event type that was found.
            if (matchingEventTypes.Count == 0)
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Warning, "No business event is found with the name "+ this.BusinessEventTrigger + ". Request: " + r.Context.Request.RawUrl);
                base.IndexB(r);
                return;
            }

            if (matchingEventTypes[0] == null)
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Warning, "Unknown business event triggered. Business event: " + this.BusinessEventTrigger + ". Request: " + r.Context.Request.RawUrl);
                base.IndexB(r);
                return;
            }

            //Registering this page in the sitemap, in order to found again by Ozeki web sockets server while they process the send data requests.
            SocketLinkEnabled = true;
            RegisterInSitemapForWebsocket(r);

            //Trying to find C who has got a connection with the particular session. C will execute the request and send it
            //towards this GPC through the sitemap, which redirects it towards this OzPower instance. This OzPower instance, OzPowerBusiness_WebProcedureHost
            //passes the event request handling to this GPC.
            OzC c = getCFromSession(r);
            if (c != null)
            {
                // Stored before sending, so the power can find this component by session when a
                // reply arrives.
                r.Session.AddOrUpdateSessionData("BusinessProcedure.GPC", this);
                OzMessage msg = createMessage(BusinessEventTrigger, r);
                c.Msg.Out(msg);
            }

            base.IndexB(r);
        }

        private OzC getCFromSession(OzHttpRequestParams r)
        {
            // The session's UserID is used as the connection ID; an empty ID or an unknown
            // connection means nothing is sent.
            string connectionID = r.Session.UserID;
            if (String.IsNullOrEmpty(connectionID))
                return null;

            OzC c = OzConnectionManager.Instance[connectionID];
            if (c == null)
                return null;

            // Creates the web procedure power on the connection's host; that power intercepts
            // incoming messages and puts them into this component.
            c.PowerHost.CreatePower(typeof(OzPowerBusiness_WebProcedureHost));
            return c;
        }

        private OzMessage createMessage(string businessEventTrigger, OzHttpRequestParams r)
        {
            // FromAddress holds the session ID, and findGPC in the power looks up a session by a
            // message's ToAddress, so a reply addressed back here finds this component. Text is
            // the event type name.
            return new OzMessage()
            {
                FromConnection = r.Session.UserID,
                FromAddress = r.Session.ID,
                ToConnection = OzBusinessHub.Instance.ID,
                Text = businessEventTrigger
            };
        }
    }
}
