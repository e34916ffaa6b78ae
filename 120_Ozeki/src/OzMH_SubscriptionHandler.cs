namespace Ozeki
{
    /// <summary>
    /// Message handler for the subscription commands ("subscribe", "unsubscribe",
    /// "subscribers") of connections that have the subscribers power.
    /// </summary>
    public class OzMH_SubscriptionHandler
    {
        public static OzProcResult In(OzC c, OzMessageDeliveryTask task)
        {
            if (c == null || task == null || task.Message == null)
                return OzProcResult.Ignored;

            OzPowerSubscribers power = c.PowerHost.GetPower<OzPowerSubscribers>();
            if (power == null)
                return OzProcResult.Ignored;

            return power.SubscriptionManager.ProcessSubscribeInput(task) ? OzProcResult.Processed : OzProcResult.Ignored;
        }

        public static string GetHelp()
        {
            return "<B>subscribe</B><BR>\r\n" +
                "<B>unsubscribe</B><BR>\r\n" +
                "<B>subscribers</B><BR>\r\n";
        }
    }
}
