/*
 * Provides a platform-neutral base for reading screen geometry and keeping browser windows
 * visible. A subclass supplies the screen list, the default screen and the working-area values,
 * then registers itself through SetInstance. The base class merges those screens into one desktop
 * rectangle and clamps a window onto the screen that holds its centre. OzBounds stores edge
 * coordinates rather than sizes, so a width is RightBorder minus LeftBorder.
 */
using System;
using Ozeki.Libs.Rex;

namespace Ozeki
{
    public struct OzBounds
    {
        public int LeftBorder;
        public int RightBorder;
        public int TopBorder;
        public int BottomBorder;

        public OzBounds(int left,int right, int top, int bottom)
        {
            LeftBorder = left;
            RightBorder = right;
            TopBorder = top;
            BottomBorder = bottom;
        }
    }
    public struct OzScreen
    {
        public OzBounds Bounds;
        string Name;

        public OzScreen(OzBounds bounds, String name)
        {
            Bounds = bounds;
            Name = name;
        }
    }

    public abstract class OzNativeScreenHelper
    {
         /// <summary>
        /// Returns the native screen helper.
        /// </summary>
        public static OzNativeScreenHelper Instance { get; private set; }

        /// <summary>
        /// Subclasses call this to publish themselves; Instance stays null until one does.
        /// </summary>
        protected static void SetInstance(OzNativeScreenHelper instance)
        {
            Instance = instance;
        }

        public abstract bool IsOnScreen(OzBrowserWindowDescription form);

        public abstract void PutOnScreen(OzBrowserWindowDescription form);

        /// <summary>
        /// Retrieves current desktop boundaries.
        /// </summary>
        /// The desktop can be made of multiple screens, but it has only one boundary - this is what is returned.
        
        public OzBounds GetCurrentDesktopBounds()
        {
            // Because the start is all zeros, the result always contains the origin: screens
            // spanning 0..1920 and 1920..3840 horizontally give 0..3840, and an empty screen list
            // returns all zeros.
            OzBounds desktopBounds = new OzBounds{LeftBorder=0,RightBorder=0,TopBorder=0,BottomBorder=0};
            foreach (var screen in GetScreens())
            {
                var s = screen;
                if (s.Bounds.LeftBorder < desktopBounds.LeftBorder)
                    desktopBounds.LeftBorder = s.Bounds.LeftBorder;
                if (s.Bounds.RightBorder > desktopBounds.RightBorder)
                    desktopBounds.RightBorder = s.Bounds.RightBorder;
                if (s.Bounds.TopBorder < desktopBounds.TopBorder)
                    desktopBounds.TopBorder = s.Bounds.TopBorder;
                if (s.Bounds.BottomBorder > desktopBounds.BottomBorder)
                    desktopBounds.BottomBorder = s.Bounds.BottomBorder;
            }

            return desktopBounds;
        }

      
        public abstract int GetDefaultScreenWorkingAreaHeight();

        public abstract int GetDefaultScreenWorkingAreaWidth();

        public abstract int GetDefaultScreenWorKingAreaLeftBorder();

        public abstract int GetDefaultScreenWorKingAreaTopBorder();

        public abstract OzScreen[] GetScreens();

        public abstract OzScreen GetDefaultScreen();

        public void CorrectWindowPositionAndSize(OzBrowserWindowDescription desc)
        {
            if (desc.Window == null)
                return;
            IOzNativeUIWindow w = desc.Window;

            OzScreen screen = findActiveScreen(w);
            
            int screenWidth = screen.Bounds.RightBorder - screen.Bounds.LeftBorder;
            int screenHeight = screen.Bounds.BottomBorder - screen.Bounds.TopBorder;
            
            // Oversized windows are shrunk before the position checks below so those checks can
            // fit them; a width of 2000 on a 1920-wide screen becomes 1900.
            if (w.Width > screenWidth)
            {
                w.Width = screenWidth-20;
            }

            if (w.Height > screenHeight)
            {
                w.Height = screenHeight-20;
            }

            // Each edge is pushed 10 pixels inside the screen; on a screen starting at 0, a Left
            // of -50 becomes -50 + (0 - (-50) + 10) = 10.
            if (w.Left < screen.Bounds.LeftBorder) 
            {
                w.Left += screen.Bounds.LeftBorder - w.Left + 10;
            }

            // Example: Left 1500 and Width 800 on a screen ending at 1920 gives Left -= 2300 -
            // 1910, so Left becomes 1110 and the right edge sits at 1910.
            if (w.Left+w.Width > screen.Bounds.RightBorder) 
            {
                w.Left -= (w.Left + w.Width) - (screen.Bounds.RightBorder-10);
            }

            if (w.Top < screen.Bounds.TopBorder)
            {
                w.Top += screen.Bounds.TopBorder - w.Top+ 10;
            }

            if (w.Top + w.Height > screen.Bounds.BottomBorder)
            {
                w.Top -= w.Top + w.Height - (screen.Bounds.BottomBorder-10);
            }
        }

        /// <summary>
        /// Picks the first screen whose interior strictly contains the window's centre point; a
        /// centre lying exactly on a border, or outside every screen, falls back to the default
        /// screen.
        /// </summary>
        private OzScreen findActiveScreen(IOzNativeUIWindow w)
        {
            OzScreen[] screens = GetScreens();
            OzScreen activeScreen = GetDefaultScreen();
            double midX = w.Left + w.Width / 2;
            double midY = w.Top + w.Height / 2;
            
            foreach (var screen in screens)
            {
                var s = screen;
                if (midX > s.Bounds.LeftBorder && midX < s.Bounds.RightBorder && midY > s.Bounds.TopBorder && midY < s.Bounds.BottomBorder)
                {
                    activeScreen = s;
                    break;
                }
            }

            return activeScreen;
        }
    }
}
