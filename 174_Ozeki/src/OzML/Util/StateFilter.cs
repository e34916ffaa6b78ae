/*
 * Maps session states to short text labels. One method labels the current state; the other labels
 * only a change from the previous state.
 */
using Ozeki.VoIP;

namespace Ozeki.OzML.Util;

public class StateFilter
{
    /// <summary>
    /// Checks run in order and the first match wins, so a state that meets several tests gets the
    /// earliest label. Any state that matches nothing, whether ended or not, falls back to
    /// "Completed".
    /// </summary>
    public static string FilterCurrentState(SessionState sessionState)
    {
        if (sessionState.IsRinging())
        {
            return "Ringing";
        }
        else if (sessionState.IsHeld())
        {
            return "Hold";
        }
        else if (sessionState == SessionState.Transferred)
        {
            return "Transferred";
        }
        else if (sessionState.IsInCall())
        {
            return "InCall";
        }
        else if (sessionState == SessionState.Busy)
        {
            return "Busy";
        }
        else if (sessionState == SessionState.Cancelled)
        {
            return "Cancelled";
        }
        else if (sessionState.IsSessionEndedWithError())
        {
            return "Error";
        }
        else if (sessionState.IsSessionEnded())
        {
            return "Completed";
        }

        return "Completed";
    }

    /// <summary>
    /// Returns a label only when the state has entered a group it was not in before, and null
    /// otherwise. Transferred, Busy and Cancelled are reported every time, whatever the previous
    /// state. For example, Ringing after Ringing skips the first branch and yields null unless a
    /// later check matches.
    /// </summary>
    public static string? FilterStateTransition(SessionState sessionState, SessionState lastSessionState)
    {
        if (sessionState.IsRinging() && !lastSessionState.IsRinging())
        {
            return "Ringing";
        }
        else if (sessionState.IsHeld() && !lastSessionState.IsHeld())
        {
            return "Hold";
        }
        else if (sessionState == SessionState.Transferred)
        {
            return "Transferred";
        }
        else if (sessionState.IsInCall() && !lastSessionState.IsInCall())
        {
            return "InCall";
        }
        else if (sessionState == SessionState.Busy)
        {
            return "Busy";
        }
        else if (sessionState == SessionState.Cancelled)
        {
            return "Cancelled";
        }
        else if (sessionState.IsSessionEndedWithError() && !lastSessionState.IsSessionEndedWithError())
        {
            return "Error";
        }
        else if (sessionState.IsSessionEnded() && !lastSessionState.IsSessionEnded())
        {
            return "Completed";
        }

        return null;
    }
}
