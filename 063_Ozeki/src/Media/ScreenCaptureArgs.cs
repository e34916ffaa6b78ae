using System;
using System.Drawing;

namespace Ozeki.Media
{
    /// <summary>Crated when taking a screen shot. Contaning the taken image of the desktop.</summary>
    public class ScreenCaptureArgs : EventArgs
    {
        /// <summary>The image of the desktop</summary>
        public Bitmap Screen { get; private set; }
        /// <summary>Creates an EventArgs for ScreenCaptureArgs</summary>
        /// <param name="screen">The image of the desktop</param>
        public ScreenCaptureArgs(Bitmap screen)
        {
            // Only the reference is stored, so disposing the bitmap elsewhere affects every holder
            // of these args.
            Screen = screen;
        }
    }
}
