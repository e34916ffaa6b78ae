/*
 * Handles incoming system messages for a connection. In returns Ignored for empty text; Processed
 * when the text is a subscription request; Ignored for text without the system message prefix; and
 * Processed for any other prefixed text. A subscription request needs a connection that implements
 * IOzMH_SubscriptionHandler and holds the subscribers power.
 */
namespace Ozeki
{
    public class OzMH_SystemMessages
    {
        public static OzProcResult In(OzC c, string stringRep, OzMessage msg)
        {
            if (string.IsNullOrEmpty(stringRep))
                return OzProcResult.Ignored;

            // Subscription handling runs before the prefix check, but it only succeeds for
            // prefixed text containing one of the two keywords.
            if (handle_Subscribe(c, stringRep, msg))
                return OzProcResult.Processed;

            if (!stringRep.StartsWith("[OZEKI SYSTEM MESSAGE]"))
                return OzProcResult.Ignored;

            handle_ConversationOpen(c, stringRep, msg);

            return OzProcResult.Processed;
        }

        private static bool handle_ConversationOpen(OzC c, string stringRep, OzMessage msg)
        {
            lock (c)
            {
                return false;
            }
        }

        static bool handle_Subscribe(OzC c, string stringRep, OzMessage msgRequest)
        {
            if (!(c is IOzMH_SubscriptionHandler))
                return false;

            if (!c.PowerHost.HasPower<OzPowerSubscribers>())
                return false;

            lock (c)
            {
                // OPEN is tested first, so prefixed text containing both CONVERSATION_OPEN and
                // CONVERSATION_CLOSE subscribes; the request message itself is passed to the
                // subscription manager, under a lock on the connection.
                if (stringRep.StartsWith("[OZEKI SYSTEM MESSAGE]") && stringRep.Contains("CONVERSATION_OPEN"))
                {
                    c.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Subscribe(msgRequest, false);
                    return true;
                }

                if (stringRep.StartsWith("[OZEKI SYSTEM MESSAGE]") && stringRep.Contains("CONVERSATION_CLOSE"))
                {
                    c.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Unsubscribe(msgRequest, false);
                    return true;
                }
                return false;
            }
        }
    }
}
