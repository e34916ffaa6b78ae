/*
 * Months numbered 1 to 12 in a byte, matching calendar month numbers, so zero names no member.
 */
namespace Ozeki;

public enum OzEnum_Month : byte
{
    /// <summary>
    /// Starting at 1 lets (OzEnum_Month)dateTime.Month convert directly; for example, 3 becomes
    /// March.
    /// </summary>
    [OzA_NiceTypeName("January")]
    January = 1,
    [OzA_NiceTypeName("February")]
    February,
    [OzA_NiceTypeName("March")]
    March,
    [OzA_NiceTypeName("April")]
    April,
    [OzA_NiceTypeName("May")]
    May,
    [OzA_NiceTypeName("June")]
    June,
    [OzA_NiceTypeName("July")]
    July,
    [OzA_NiceTypeName("August")]
    August,
    [OzA_NiceTypeName("September")]
    September,
    [OzA_NiceTypeName("October")]
    October,
    [OzA_NiceTypeName("November")]
    November,
    [OzA_NiceTypeName("December")]
    December
}
