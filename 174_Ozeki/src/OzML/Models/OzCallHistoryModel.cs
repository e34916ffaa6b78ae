/*
 * Flattens a call history entry into string fields. The start time is formatted as "yyyy-MM-dd
 * HH:mm:ss", and the direction, session state and call type become their enum member names.
 */
using Ozeki.Common;
using Ozeki.PBX;

namespace Ozeki.OzML.Models;

public class OzCallHistoryModel
{
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    public string? StartTime;
    public string? Direction;
    public string? Source;
    public string? Destination;
    public string? CallerId;
    public string? Dialed;
    public string? State;
    public string? Type;
    public string? CallId;

    /// <summary>
    /// Leaves every field null.
    /// </summary>
    public OzCallHistoryModel()
    {

    }

    public OzCallHistoryModel(OzCallHistoryEntry entry)
    {
        StartTime = entry.DateTime.ToString(DateFormat);
        Direction = entry.CallDirection.ToString();
        Source = entry.Source;
        Destination = entry.Destination;
        CallerId = entry.CallerId;
        Dialed = entry.DialedNumber;
        State = entry.SessionState.ToString();
        Type = entry.CallType.ToString();
        CallId = entry.SessionId;
    }
}
