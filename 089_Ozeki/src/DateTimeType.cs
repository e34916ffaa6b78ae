/*
 * Four date and time kinds stored in a byte, each labeled through OzA_NiceTypeName.
 */
namespace Ozeki;

public enum DateTimeType : byte
{
    [OzA_NiceTypeName("date")]
    Date = 0,
    [OzA_NiceTypeName("time")]
    Time,
    [OzA_NiceTypeName("datetime-local")]
    DateTime,
    [OzA_NiceTypeName("datetime-exact")]
    DateTimeExact
}
