namespace Ozeki
{
    /// <summary>
    /// A connection that receives alarms from alarm systems (e.g. a Contact ID receiver).
    /// </summary>
    public interface IOzAlarmSource
    {
    }

    /// <summary>
    /// A connection that passes alarm notifications on (e.g. a Contact ID sender, a VoIP alert call).
    /// </summary>
    public interface IOzNotificationChannel
    {
    }
}
