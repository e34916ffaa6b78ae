/*
 * Exposes user32 message functions and registers two named window messages once, on first use of
 * the class. Every process that registers the same name gets the same message number, so processes
 * can signal one another, including by broadcast to all top-level windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki;

public static class OzWin32WindowIPC
{
    public const int HWND_BROADCAST = 0xffff;
    
    [DllImport("user32", SetLastError = false)]
    public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool SendNotifyMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
     
    [DllImport("user32")]
    public static extern int RegisterWindowMessage(string message);

    public static readonly int WM_OZEKI_SECOND_INSTANCE_ATTEMPT = RegisterWindowMessage("WM_OZEKI_SECOND_INSTANCE_ATTEMPT");
    
    public static readonly int OZ_APPCOMMAND = RegisterWindowMessage("OZ_APPCOMMAND");
}
