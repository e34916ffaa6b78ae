/*
 * Event data naming a window by ID and how many times it should blink on the taskbar.
 */
using Ozeki.Libs.Ajax;
using System;

namespace Ozeki
{
    public class OzTaskBarWindowBlinkEventArgs : EventArgs
    {
        public int Count { get; private set; }
        public string WindowID { get; private set; }

        public OzTaskBarWindowBlinkEventArgs(string windowID, int count)
        {
            Count = count;
            WindowID = windowID;
        }
    }
}
