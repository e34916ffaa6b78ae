/*
 * Weekdays numbered from Sunday as 0, the same order as System.DayOfWeek.
 */
namespace Ozeki;

public enum OzEnum_WeekDay : byte
{
    Sunday = 0,
    Monday = 1,
    Tuesday = 2,
    Wednesday = 3,
    Thursday = 4,
    Friday = 5,
    Saturday = 6
}
