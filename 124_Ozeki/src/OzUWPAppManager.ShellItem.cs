using System.Runtime.InteropServices;

namespace Ozeki
{
    public static partial class OzUWPAppManager
    {
        /// <summary>
        /// The shell's item (a file given by its path), made by SHCreateItemFromParsingName. It is
        /// only handed on to SHCreateShellItemArrayFromShellItem, so no method of it is declared.
        /// </summary>
        [ComImport]
        [Guid(IIDGuid.IShellItem)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellItem
        {
        }

        /// <summary>
        /// The shell's item array that ActivateForFile opens; only handed on, so no method of it is
        /// declared.
        /// </summary>
        [ComImport]
        [Guid(IIDGuid.IShellItemArray)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellItemArray
        {
        }
    }
}
