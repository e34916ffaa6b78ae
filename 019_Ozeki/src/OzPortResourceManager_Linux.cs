/*
 * Marks sockets as reusable on Linux by setting SO_REUSEADDR through Mono.Posix syscalls.
 * TryToRecyclePort opens a new TCP socket descriptor and returns true if the option is already on;
 * otherwise it tries to set it, logging each outcome. TryToMakeSocketReusable applies the same
 * setter to the handle of an existing socket.
 */
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzPortResourceManager_Linux : OzPortResourceManager
    {
        public static void TakeOver()
        {
            SetInstance(new OzPortResourceManager_Linux());
        }
        protected override bool TryToRecyclePort(int port, ProtocolType type)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, String.Format("Trying to recycle busy {0} {1} port...", port, type));

            // The socket is created as IPv4 TCP whatever the type argument, and port and type
            // appear only in the log text.
            int descriptor = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, UnixSocketProtocol.IPPROTO_TCP);

            if (descriptor < 0)
            {
                OzLogger.Log(LogSource, LogLevel.Error, String.Format("{0} {1} port cannot be recycled. Cannot access file descriptior of the socket.", port, type));
                return false;
            }

            if (checkIfSocketReusable(descriptor))
            {
                OzLogger.Log(LogSource, LogLevel.Debug, String.Format("{0} {1} port is already recyclable.", port, type));
                return true;
            }

            if (!tryMakeSocketReusable(descriptor))
            {
                OzLogger.Log(LogSource, LogLevel.Error, String.Format("{0} {1} port cannot be recycled.", port, type));
                return false;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, String.Format("{0} {1} port is now recyclable.", port, type));
            return true;
        }

        public override bool TryToMakeSocketReusable(System.Net.Sockets.Socket socket)
        {
            return tryMakeSocketReusable(socket.Handle.ToInt32());
        }

        private bool checkIfSocketReusable(int handle)
        {
            int running;

            // A failing getsockopt counts as not reusable, so the caller then tries to set the
            // option.
            if (Syscall.getsockopt(handle, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_REUSEADDR, out running) != 0)
                return false;

            if (running != 1) return false;

            return true;
        }
        private bool tryMakeSocketReusable(int handle)
        {
            // setsockopt returns 0 on success, and any other value is reported as failure.
            if (Syscall.setsockopt(handle, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_REUSEADDR, 1) != 0)
                return false;

            return true;
        }
    }
}
