namespace Ozeki
{
	/// <summary>
	/// A connection an alarm comes from (a Contact ID receiver); its types are offered by
	/// OzTypeSelectorAlarmSource.
	/// </summary>
	public interface IOzAlarmSource
	{
	}

	/// <summary>
	/// A connection that passes an alert on (a VoIP call, a Contact ID sender); its types are offered
	/// by OzTypeSelectorNotificationChannel.
	/// </summary>
	public interface IOzNotificationChannel
	{
	}
}
