/*
 * Helpers shared by the ringing strategies, used to shuffle member lists and to drop members who
 * are already in a session.
 */
namespace Ozeki.PBX {
public static class OzStrategyHelpers {
    public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source) {
        Random rnd = new Random();
        // Orders by a random key per item; the ordering is lazy, so the shuffle happens when the
        // result is enumerated.
        return source.OrderBy((item) => rnd.Next());
    }

    /// <summary>
    /// Works on a copy, so the caller's list is unchanged. For example, members [101, 102] with one
    /// session whose caller owner is 101 gives [102].
    /// </summary>
    public static List<string> GetAvailableMembers(List<string> members, IEnumerable<VoIP.ISession> activeSessions) {
        var numbersToCall = new List<string>(members);
        foreach (var activeSession in activeSessions) {
            if (numbersToCall.Contains(activeSession.CalleeInfo.Owner!.ExtensionID)) {
                numbersToCall.Remove(activeSession.CalleeInfo.Owner!.ExtensionID);
            }
            if (numbersToCall.Contains(activeSession.CallerInfo.Owner!.ExtensionID)) {
                numbersToCall.Remove(activeSession.CallerInfo.Owner!.ExtensionID);
            }
        }
        return numbersToCall;
    }
}
}
