/*
 * Builds a date-time label for a given moment, fixing its display type in the base constructor.
 */
namespace Ozeki;

using System;
public class OzGPC_DateLabel : OzGPC_DateTimeLabel
{
    public OzGPC_DateLabel(DateTime dateTime) : base(dateTime, DateTimeType.DateTime)
    {
    }
}    
