/*
 * Event data for OnTaskBarFriendBlink: the target window ID and a blink count. Note the
 * constructor order, window ID first.
 */
namespace Ozeki
{
    public class OzTaskBarWindowBlinkEventArgs : System.EventArgs
    {
        #region Properties

        public int Count { get; private set; }

        public string WindowID { get; private set; }

        #endregion


        public OzTaskBarWindowBlinkEventArgs(string windowID, int count)
        {
            Count = count;
            WindowID = windowID;
        }
    }
}
