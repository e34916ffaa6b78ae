/*
 * Sequential-layout rectangle of four int edges for Win32 interop. Width and Height are absolute
 * edge differences; for example, Left 10 and Right 4 give a Width of 6.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Win32
{
    #region > System Structs

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public override string ToString()
        {
            return string.Format("Left = {0}, Top = {1}, Right = {2}, Bottom ={3}", Left, Top, Right, Bottom);
        }

        public int Width
        {
            get { return Math.Abs(Right - Left); }
        }

        public int Height
        {
            get { return Math.Abs(Bottom - Top); }
        }
    }

    #endregion Structures
}
