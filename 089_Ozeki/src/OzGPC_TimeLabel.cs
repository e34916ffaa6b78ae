/*
 * Builds a date-time label for a given moment that shows only its time.
 */
namespace Ozeki;

using System;
public class OzGPC_TimeLabel : OzGPC_DateTimeLabel
{
    public OzGPC_TimeLabel(DateTime dateTime) : base(dateTime, DateTimeType.Time)
    {
    }
}    
