/*
 * Converts a time interval to its length in seconds and throws for any value not listed.
 */
namespace Ozeki;

/// <summary>
/// Lengths of the OzEnum_TimeInterval periods.
/// </summary>
public static class OzEnum_TimeInterval_Func
{
	public static int ToSeconds(OzEnum_TimeInterval interval)
	{
		switch (interval)
		{
			case OzEnum_TimeInterval.Hour:
				return 3600;
			case OzEnum_TimeInterval.Day:
				return 86400;
			case OzEnum_TimeInterval.Week:
				// Seven days, 604800 seconds.
				return 7 * 86400;
			default:
				throw new ArgumentOutOfRangeException(nameof(interval));
		}
	}
}
