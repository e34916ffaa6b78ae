/*
 * Declares an internal contract for native process, thread, debugger, signature-check and
 * module-loading calls, plus the access-right flags that OpenProcess takes. Only the method shapes
 * are given here, and an implementing class supplies the behaviour.
 */
using System;
using System.Threading;

namespace Ozeki
{
    internal interface IProtectionAPI
    {
        bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, uint nSize, out int lpNumberOfBytesWritten);
        IntPtr OpenProcess(OzProcessAccess dwDesiredAccess, bool bInheritHandle, int dwProcessId);
        /// <summary>
        /// startFunction is a managed ThreadStart delegate, and the new thread's id comes back
        /// through threadId.
        /// </summary>
        IntPtr CreateThread(IntPtr securityAttributes, uint stackSize, ThreadStart startFunction, IntPtr threadParameter, uint creationFlags, out uint threadId);
        uint NtSetInformationThread(IntPtr threadHandle, int threadInformationClass, int threadInformation, int threadInformationLength);
        void OutputDebugString(string lpOutputString);
        IntPtr FindWindow(string lpClassName, string lpWindowName);
        void DebugBreak();
        bool IsDebuggerPresent();
        bool CheckRemoteDebuggerPresent(IntPtr hProcess, out bool isDebuggerPresent);
        bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, out bool pfWasVerified);
        IntPtr LoadLib(string lpFileName);
        IntPtr GetProcAddr(IntPtr hModule, string procedureName);
    }
    [Flags]
    internal enum OzProcessAccess : int
    {
        /// <summary>
        /// ORs every named right except Synchronize, then adds 0x100000, which equals Synchronize,
        /// so all nine named bits are set, giving 0x10067B.
        /// </summary>
        AllAccess = Terminate | CreateThread | VMOperation | VMRead | VMWrite | DuplicateHandle | SetInformation | QueryInformation | 0x100000,
        CreateThread = 0x0002,
        DuplicateHandle = 0x0040,
        QueryInformation = 0x0400,
        SetInformation = 0x0200,
        Terminate = 0x0001,
        VMOperation = 0x0008,
        VMRead = 0x0010,
        VMWrite = 0x0020,
        Synchronize = 0x00100000,
    }
}
