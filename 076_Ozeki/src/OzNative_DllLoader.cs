/*
 * Wraps kernel32 LoadLibrary and FreeLibrary in Try-style methods that return a success flag and
 * pass back a handle or a readable error through out parameters. Failures are turned into text by
 * reading the thread's last Win32 error code and asking FormatMessage for its system description.
 * Because the imports set SetLastError, that code is captured right after the native call, so
 * getLastErrorMessage has to run before any other P/Invoke that could overwrite it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ozeki
{
    public class OzNative_DllLoader
    {
        #region Native method
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);


        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int FormatMessage(
            uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
            StringBuilder lpBuffer, int nSize, IntPtr Arguments);

        /// <summary>
        /// Tells FormatMessage to look the code up in the system message table rather than in a
        /// module or a supplied string.
        /// </summary>
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        /// <summary>
        /// Language id zero lets FormatMessage choose the language by its default search order.
        /// </summary>
        private const uint LANG_NEUTRAL = 0x00;
        #endregion

        #region load/free interface

        /// <summary>
        /// LoadLibrary with error handling
        /// </summary>
        /// <param name="dllToLoad">full path</param>
        /// <param name="hModule">out hModule</param>
        /// <param name="errorMessage">out error message</param>
        /// <returns>true if succeded | false error</returns>
        public static bool TryLoadLibrary(string dllToLoad, out IntPtr hModule, out string errorMessage)
        {
            // A missing file is reported without calling LoadLibrary, so no Win32 error text is
            // added; a relative path is checked against the current directory.
            if (!System.IO.File.Exists(dllToLoad))
            {
                hModule = IntPtr.Zero;
                errorMessage = "File not found: " + dllToLoad;
                return false;
            }
            else
            {
                // A zero handle means failure; on success the caller owns the module handle and
                // releases it through TryFreeLibrary.
                hModule = LoadLibrary(dllToLoad);
                if (hModule == IntPtr.Zero)
                {
                    errorMessage = "Could not load library. " + getLastErrorMessage();
                    return false;
                }

                errorMessage = null;
                return true;
            }
        }

        /// <summary>
        /// FreeLibrary with error handling
        /// </summary>
        /// <param name="hModule">hModul to unload</param>
        /// <param name="errorMessage">out error</param>
        /// <returns>true if succeded | false error</returns>
        public static bool TryFreeLibrary(IntPtr hModule, out string errorMessage)
        {

            // FreeLibrary returns false on failure, and the reason is then read from the last
            // Win32 error.
            if (FreeLibrary(hModule))
            {
                errorMessage = null;
                return true;
            }
            else
            {
                errorMessage = "Could not unload library. " + getLastErrorMessage();
                return false;
            }
        }
        #endregion

        /// <summary>
        /// private method to get the last windows error code as string
        /// </summary>
        /// <returns>the description of the last win32 error</returns>
        private static string getLastErrorMessage()
        {
            int errorCode = Marshal.GetLastWin32Error();

            // The buffer capacity of 256 is passed as nSize; the return value of FormatMessage is
            // ignored, so if formatting fails the builder stays empty and the message text after
            // the prefix is blank.
            StringBuilder builder = new StringBuilder(256);
            FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, (uint)errorCode, LANG_NEUTRAL, builder, builder.Capacity, IntPtr.Zero);
            return builder.ToString();
        }
    }
}
