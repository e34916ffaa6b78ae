/*
 * Answers screen questions on Windows using WinForms Screen data and native DPI calls. It checks
 * whether a window description fits on a screen, moves a window description onto the primary
 * screen, and lists screens. Working-area width and height are divided by the monitor's effective
 * DPI scale. 96 DPI counts as 1.0 and is also the fallback when the DPI query fails or isn't
 * available.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Ozeki
{
    public class OzWindowsScreenHelper : OzNativeScreenHelper
    {
        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(ProcessDPIAwareness value);
        public enum ProcessDPIAwareness
        {
            ProcessDPIUnaware = 0,
            ProcessSystemDPIAware = 1,
            ProcessPerMonitorDPIAware = 2
        }

        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

        /// <summary>
        /// The HRESULT comes back as IntPtr, and GetDpi treats any nonzero value as failure.
        /// </summary>
        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor(
                   [In] IntPtr hmonitor,
                   [In] DpiType dpiType,
                   out uint dpiX,
                   out uint dpiY);

        public static void TakeOver()
        {
            SetInstance(new OzWindowsScreenHelper());
        }

        /// <summary>
        /// Returns true only when the whole window rectangle fits inside a single screen's working
        /// area. A window that straddles two monitors returns false.
        /// </summary>
        public override bool IsOnScreen(OzBrowserWindowDescription form)
        {
            Screen[] screens = Screen.AllScreens;
            foreach (Screen screen in screens)
            {
                Rectangle wa = screen.WorkingArea;
                Rectangle fr = new Rectangle(form.PositionX, form.PositionY, form.Width, form.Height);
                if (wa.Contains(fr))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the window to the primary working area, shifted 0 to 19 pixels right and down, and
        /// makes it 400 wide. Its height is the working-area height minus PositionY minus 5.
        /// Example: with top 0, height 1040 and a vertical offset of 7, the height is 1028.
        /// </summary>
        public override void PutOnScreen(OzBrowserWindowDescription form)
        {
            Screen screen = Screen.PrimaryScreen;
            form.PositionX = screen.WorkingArea.Left + new Random().Next(20);
            form.PositionY = screen.WorkingArea.Top + new Random().Next(20);
            form.Width = 400;
            form.Height = screen.WorkingArea.Height - form.PositionY - 5;
        }

        /// <summary>
        /// Calls the native setter only when the OS major version is 6 or higher. A missing DLL or
        /// entry point is ignored.
        /// </summary>
        public static void SetDpiAwareness(ProcessDPIAwareness state)
        {
            try
            {
                if (Environment.OSVersion.Version.Major >= 6) //OS >= vista
                {
                    SetProcessDpiAwareness(state);
                }
            }
            catch (EntryPointNotFoundException)
            {
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Turns effective DPI into a scale factor; for example, 144 DPI gives 1.5.
        /// </summary>
        public float xscale(Screen screen)
        {
            uint dpiX, dpiY;
            this.GetDpi(screen, DpiType.Effective, out dpiX, out dpiY);
            return dpiX / 96.0f;
        }
        public float yscale(Screen screen)
        {
            uint dpiX, dpiY;
            this.GetDpi(screen, DpiType.Effective, out dpiX, out dpiY);
            return dpiY / 96.0f;
        }

        /// <summary>
        /// Finds the monitor nearest to a point one pixel inside the screen's top-left corner and
        /// asks for its DPI. A nonzero result, or a missing DLL or entry point, sets both values to
        /// 96.
        /// </summary>
        public void GetDpi(Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            IntPtr my = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2 /*MONITOR_DEFAULTTONEAREST*/);
            try
            {
                if (GetDpiForMonitor(my, dpiType, out dpiX, out dpiY) != IntPtr.Zero)
                {
                    dpiX = dpiY = 96;
                }
            }
            catch (DllNotFoundException)
            {
                dpiX = dpiY = 96;
            }
            catch (EntryPointNotFoundException)
            {
                dpiX = dpiY = 96;
            }
        }

        public override int GetDefaultScreenWorkingAreaHeight()
        {
            var screen = Screen.PrimaryScreen;
            // The result is in 96-DPI units and truncated; for example, 2160 pixels at 144 DPI
            // gives 1440.
            return (int)(screen.WorkingArea.Height / yscale(screen));
        }

        public override int GetDefaultScreenWorkingAreaWidth()
        {
            var screen = Screen.PrimaryScreen;
            return (int)(screen.WorkingArea.Width / xscale(screen));
        }

        /// <summary>
        /// Unlike width and height, the border offsets are returned in raw pixels.
        /// </summary>
        public override int GetDefaultScreenWorKingAreaLeftBorder()
        {
            return Screen.PrimaryScreen.WorkingArea.Left;
        }

        public override int GetDefaultScreenWorKingAreaTopBorder()
        {
            return Screen.PrimaryScreen.WorkingArea.Top;
        }

        public int GetWorkingAreaHeight(Screen screen)
        {
            return (int)(screen.WorkingArea.Height / yscale(screen));
        }

        public int GetWorkingAreaWidth(Screen screen)
        {
            return (int)(screen.WorkingArea.Width / xscale(screen));
        }

        public override OzScreen[] GetScreens()
        {
            List<OzScreen> screens = new List<OzScreen>();
            foreach (Screen item in Screen.AllScreens)
            {
                // OzBounds receives the bounds in the order left, right, top, bottom.
                screens.Add(new OzScreen(new OzBounds(item.Bounds.Left, item.Bounds.Right, item.Bounds.Top, item.Bounds.Bottom), item.DeviceName));
            }
            return screens.ToArray();
        }

        public override OzScreen GetDefaultScreen()
        {
            var screen = Screen.PrimaryScreen;
            return new OzScreen(new OzBounds(screen.Bounds.Left, screen.Bounds.Right, screen.Bounds.Top, screen.Bounds.Bottom), screen.DeviceName);
        }
    }
}
