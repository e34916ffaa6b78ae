using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Ozeki
{
    public static partial class OzUWPAppManager
    {
        /// <summary>
        /// Launches the specified UWP application. 
        /// </summary>
        /// <param name="appUserModelId">Specifies the UWP application to launch. 
        /// If this parameter is NULL, it will fail with error code E_INVALIDARG. 
        /// Perform a web search for "Application User Model ID" or "AppUserModelID" 
        /// for more information about this ID and how to locate the appropriate 
        /// ID for your application.</param>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="pid">Processid</param>
        public static void Run(string appUserModelId, string sourcePath, out uint pid)
        {
            // Creating this ComImport class instantiates the system's activation manager by its
            // CLSID.
            ApplicationActivationManager appActiveManager = new ApplicationActivationManager();

            IShellItemArray shellItems = GetShellItemArray(sourcePath);
            // Activates the app with the "Open" verb for a single-file shell item array; a failing
            // call surfaces as an exception from the COM interop.
            appActiveManager.ActivateForFile(appUserModelId, shellItems, "Open", out pid);
        }

        private enum ActivateOptions
        {
            None = 0x00000000,
            DesignMode = 0x00000001,
            NoErrorUI = 0x00000002,
            NoSplashScreen = 0x00000004,
            PreLaunch = 0x02000000,
        }

        #region COM

        internal class IIDGuid
        {
            internal const string IApplicationActivationManager = "2e941141-7f97-4756-ba1d-9decde894a3d";
            internal const string IShellItem = "43826D1E-E718-42EE-BC55-A1E261C37BFE";
            internal const string IShellItemArray = "B63EA76D-1F85-456F-A19C-48159EFA858B";

            private IIDGuid()
            {
            }
        }

        internal class IDGuid
        {
            internal const string ApplicationActivationManager = "45BA127D-10A8-46EA-8AB7-56EA9078943C";

            private IDGuid()
            {
            }
        }

        /// <summary>
        /// Method order must match the COM interface's vtable, which is why all three methods are
        /// declared even though only ActivateForFile is called.
        /// </summary>
        [ComImport]
        [Guid(IDGuid.ApplicationActivationManager)]
        class ApplicationActivationManager : IApplicationActivationManager
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateApplication([In] String appUserModelId, [In] String arguments, [In] ActivateOptions options, out UInt32 processId);

            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateForFile([In] String appUserModelId, [In, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] IShellItemArray itemArray, [In] String verb, out UInt32 processId);

            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateForProtocol([In] String appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
        }

        /// <summary>
        /// The declaration order here defines the vtable slots; reordering or removing a method
        /// calls the wrong entry.
        /// </summary>
        [ComImport]
        [Guid(IIDGuid.IApplicationActivationManager)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IApplicationActivationManager
        {
            IntPtr ActivateApplication([In] String appUserModelId, [In] String arguments, [In] ActivateOptions options, out UInt32 processId);
            IntPtr ActivateForFile([In] String appUserModelId, [In, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] IShellItemArray itemArray, [In] String verb, out UInt32 processId);
            IntPtr ActivateForProtocol([In] String appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
        }

        #endregion // COM

        #region DLL imports for converting non-plain-text to plain text in UWP apps registry keys

        /// <summary>
        /// SHLoadIndirectString from shlwapi.dll is the magic hidden function that can extract strings from packages. 
        /// It calls a helper in Kernelbase.dll that uses the packageName to look for a matching WinRT Package name. 
        /// When named resource package is found (when resourceName is not null), 
        /// it uses the PRI API to lookup the resource from the PRI files in the package. 
        /// More detail is here : http://blogs.msdn.com/b/oldnewthing/archive/2013/12/20/10484857.aspx
        /// </summary>
        /// <param name="pszSource">input string include package name and resource</param>
        /// <param name="pszOutBuf">buffer that describe package name</param>
        /// <param name="cchOutBuf">buffer that describe resource</param>
        /// <param name="ppvReserved">IntPtr.Zero</param>
        /// <returns>if the function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code</returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern int SHLoadIndirectString(
            string pszSource,
            StringBuilder pszOutBuf,
            int cchOutBuf,
            IntPtr ppvReserved);

        /// <summary>
        /// Return string from packageName and resource ID
        /// </summary>
        /// <param name="packageNameAndResourceID">string include package name and resource id</param>
        /// <returns>return a string</returns>
        public static string ExtractStringFromPackageNameAndResourceID(
            string packageNameAndResourceID)
        {
            var outBuff = new StringBuilder(1024);
            // The HRESULT is ignored, so on failure the result is whatever the buffer holds,
            // normally an empty string; results longer than 1023 characters are cut off.
            SHLoadIndirectString(packageNameAndResourceID, outBuff, outBuff.Capacity, IntPtr.Zero);
            return outBuff.ToString();
        }

        #endregion // DLL imports for converting non-plain-text to plain text in UWP apps registry keys


        #region DLL imports for converting an path to a shellitemarray

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, so callers never get a
        /// null item without one being thrown.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateShellItemArrayFromShellItem(
            [In, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] IShellItem psi,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iIdIShellItem,
            [Out, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItemArray iShellItemArray);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateItemFromParsingName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iIdIShellItem,
            [Out, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem iShellItem);

        static IShellItem GetShellItem(string sourcePath)
        {
            Guid guidShellItem = new Guid(IIDGuid.IShellItem);
            IShellItem shellItem;
            // The path must be one the shell can parse, such as a full file system path.
            SHCreateItemFromParsingName(sourcePath, IntPtr.Zero, guidShellItem, out shellItem);
            return shellItem;
        }

        static IShellItemArray GetShellItemArray(IShellItem shellItem)
        {
            Guid guidShellArray = new Guid(IIDGuid.IShellItemArray);
            IShellItemArray shellItemArray;
            SHCreateShellItemArrayFromShellItem(shellItem, guidShellArray, out shellItemArray);
            return shellItemArray;
        }

        static IShellItemArray GetShellItemArray(string sourcePath)
        {
            return GetShellItemArray(GetShellItem(sourcePath));
        }

        #endregion
    }
}
