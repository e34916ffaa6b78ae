using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for accessing the Windows API
    /// </summary>
    public class VideoInterop
    {
        /// <summary>
        /// Fully defined CreateBindCtx.
        /// </summary>
        /// <param name="reserved">Reserved value. Must be 0</param>
        /// <param name="ppbc">The resultant bind context</param>
        /// <returns>An HRESULT code</returns>
        [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
        public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
        
        /// <summary>
        /// Fully defined MkParseDisplayName
        /// </summary>
        /// <param name="pbc">Pointer to the bind context - Cannot be 0</param>
        /// <param name="szUserName">Pointer to a Zero-terminatd string containing the display name to parse - Cannot be 0</param>
        /// <param name="pchEaten">Pointer to the number of characters successfully processed in this function - Cannot be 0</param>
        /// <param name="ppmk">Address of pointer variable that receives the interface pointer to the requested moniker object</param>
        /// <returns>An HRESULT code</returns>
        [DllImport("ole32.dll", EntryPoint = "MkParseDisplayName", CharSet = CharSet.Unicode)]
        public static extern  int MkParseDisplayName(IBindCtx pbc, [MarshalAs(UnmanagedType.LPWStr)] string szUserName, ref int pchEaten, out IMoniker ppmk);


        /// <summary>
        /// OleCreatePropertyFrame = Win32 function declaration for OleCreatePtoperyFrame
        /// </summary>
        /// <param name="hwndOwner">Parent window</param>
        /// <param name="x">Horizontal position</param>
        /// <param name="y">Vertical position</param>
        /// <param name="caption"> Caption of the dialog</param>
        /// <param name="cObjects">Number of objects</param>
        /// <param name="ppUnk">Objects</param>
        /// <param name="cPages">Number of pages</param>
        /// <param name="lpPageClsID">Property page CLSIDs</param>
        /// <param name="lcid">Locale identifier</param>
        /// <param name="dwReserved">Reserved value</param>
        /// <param name="lpvReserved">Reserved value</param>
        [DllImport("oleaut32.dll")]
        public static extern int OleCreatePropertyFrame(
            IntPtr hwndOwner,
            int x,
            int y,
            [MarshalAs(UnmanagedType.LPWStr)] string caption,
            int cObjects,
            [MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref object ppUnk,
            int cPages,
            IntPtr lpPageClsID,
            int lcid,
            int dwReserved,
            IntPtr lpvReserved);

        /// <summary>
        /// Fully defined memcopy
        /// </summary>
        /// <param name="dst">Destination address of the copy</param>
        /// <param name="src">Source address of the copy</param>
        /// <param name="count">Number of bytes copied</param>
        /// <returns>int that equals the number of bytes copied</returns>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern int memcpy(int dst, int src, int count);

        /// <summary>
        /// Fully defined memcopy
        /// </summary>
        /// <param name="dst">Destination address of the copy</param>
        /// <param name="src">Source address of the copy</param>
        /// <param name="count">Number of bytes copied</param>
        /// <returns>int that equals the number of bytes copied</returns>
        [DllImport("ntdll.dll", EntryPoint = "memcpy")]
        public static extern long memcpy(long dst, long src, long count);

        /// <summary>
        /// Fully defined RtlMoveMemory.
        /// 
        /// Copies one section of memory to another
        /// </summary>
        /// <param name="destination">Address of destionation</param>
        /// <param name="source">Source of the memory</param>
        /// <param name="length">Amount of data to copy</param>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(
            IntPtr destination,
            IntPtr source,
            int length);

        #region Windows

        /// <summary>
        /// Fully define MapViewOfFile
        /// 
        /// Gets a view of the file mapping and returns an address pointer to that memory block.
        /// 
        /// https://msdn.microsoft.com/en-us/ms538459
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(
            IntPtr hFileMappingObject,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap);
        
        /// <summary>
        /// Fully define CreateFileMapping
        /// 
        /// Creates a memory object of a specific size and returns an address pointer to that memory block.
        /// 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa366537(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(
            IntPtr hFile,
            IntPtr lpFileMappingAttributes,
            uint flProtect,
            uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow,
            string lpName);

        /// <summary>
        /// Fully define UnMapViewOfFile
        /// 
        /// Unmaps a memory block.
        /// 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa366882(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool UnmapViewOfFile(IntPtr hFile);

        /// <summary>
        /// CloseHandle
        /// 
        /// Closes a pointer or handle opened by some processing function.
        /// 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724211(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hFile);

        #endregion

        #region Linux

        #region open/close/truncate

        /// <summary>
        /// Fully define mmap
        /// 
        /// Maps a memory block and returns an address pointer to it.
        /// </summary>
        /// <param name="fd">default = -1</param>
        /// <param name="offset">default = 0</param>
        [DllImport("librt.so", EntryPoint = "mmap", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MMap(
            IntPtr hFileMappingObject,
            uint dwNumberOfBytesToMap,
            uint dwDesiredAccess,
            uint flags,
            int fd, // default
            uint offset); // default

        /// <summary>
        /// Fully define munmap
        /// 
        /// Unmaps a memory block.
        /// </summary>
        [DllImport("librt.so", EntryPoint = "munmap", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MUnmap(
            IntPtr hFileMappingObject,
            uint dwNumberOfBytesToMap);
        #endregion


        #region mmap
        /// <summary>
        /// Fully redefine memcopy
        /// Used when copying to memory.
        /// 
        /// https://linux.die.net/man/3/memcpy
        /// </summary>
        [DllImport("libc.so.6", EntryPoint = "memcpy", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy_libc(
            IntPtr dst,
            IntPtr src,
            uint count);

        #endregion


        #endregion
    }
}
