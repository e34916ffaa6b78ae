namespace Ozeki
{
    /// <summary>
    /// A connection a person's message can be sent through (SMS, e-mail, chat ...); lists of
    /// connections to send with pick these.
    /// </summary>
    public interface IOzHumanMessaging_Send
    {
    }

    /// <summary>
    /// A connection that both sends and receives people's messages.
    /// </summary>
    public interface IOzHumanMessaging_SendAndReceive
    {
    }

    /// <summary>
    /// A connection that notifications (alerts to people) can be sent through.
    /// </summary>
    public interface IOzNotificationTarget
    {
    }
}
