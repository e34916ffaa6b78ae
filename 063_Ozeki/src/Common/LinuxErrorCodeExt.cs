/*
 * Turns a LinuxErrorCode value into readable text through an extension method, so a caller can
 * write code.ToErrorString(). The switch covers two groups: standard Linux errno values from EPERM
 * through ERANGE with their usual C library messages, and device and capture results such as
 * SUCCESS, MAPFAILED or NODEVICE. Any other value falls through to a generic message built from
 * the enum value itself.
 */
namespace Ozeki.Common;

public static class LinuxErrorCodeExt
{
    /// <summary>
    /// A pure lookup that keeps no state: each listed case returns a fixed string literal, and an
    /// unlisted value reaches the default branch instead of raising an exception.
    /// </summary>
    public static string ToErrorString(this LinuxErrorCode errno)
    {
        switch (errno)
        {
            /* -------- Linux error codes-------- */
            case LinuxErrorCode.EPERM:
                // EPERM's text has no surrounding spaces, while every other errno message from
                // ENOENT to ERANGE below is padded with one space at each end, so callers that
                // compare or join these strings should trim them first.
                return "Operation not permitted";
            case LinuxErrorCode.ENOENT:
                return " No such file or directory ";
            case LinuxErrorCode.ESRCH:
                return " No such process ";
            case LinuxErrorCode.EINTR:
                return " Interrupted system call ";
            case LinuxErrorCode.EIO:
                return " I/O error ";
            case LinuxErrorCode.ENXIO:
                return " No such device or address ";
            case LinuxErrorCode.E2BIG:
                return " Argument list too long ";
            case LinuxErrorCode.ENOEXEC:
                return " Exec format error ";
            case LinuxErrorCode.EBADF:
                return " Bad file number ";
            case LinuxErrorCode.ECHILD:
                return " No child processes ";
            case LinuxErrorCode.EAGAIN:
                return " Try again ";
            case LinuxErrorCode.ENOMEM:
                return " Out of memory ";
            case LinuxErrorCode.EACCES:
                return " Permission denied ";
            case LinuxErrorCode.EFAULT:
                return " Bad address ";
            case LinuxErrorCode.ENOTBLK:
                return " Block device required ";
            case LinuxErrorCode.EBUSY:
                return " Device or resource busy ";
            case LinuxErrorCode.EEXIST:
                return " File exists ";
            case LinuxErrorCode.EXDEV:
                return " Cross-device link ";
            case LinuxErrorCode.ENODEV:
                return " No such device ";
            case LinuxErrorCode.ENOTDIR:
                return " Not a directory ";
            case LinuxErrorCode.EISDIR:
                return " Is a directory ";
            case LinuxErrorCode.EINVAL:
                return " Invalid argument ";
            case LinuxErrorCode.ENFILE:
                return " File table overflow ";
            case LinuxErrorCode.EMFILE:
                return " Too many open files ";
            case LinuxErrorCode.ENOTTY:
                return " Not a typewriter ";
            case LinuxErrorCode.ETXTBSY:
                return " Text file busy ";
            case LinuxErrorCode.EFBIG:
                return " File too large ";
            case LinuxErrorCode.ENOSPC:
                return " No space left on device ";
            case LinuxErrorCode.ESPIPE:
                return " Illegal seek ";
            case LinuxErrorCode.EROFS:
                return " Read-only file system ";
            case LinuxErrorCode.EMLINK:
                return " Too many links ";
            case LinuxErrorCode.EPIPE:
                return " Broken pipe ";
            case LinuxErrorCode.EDOM:
                return " Math argument out of domain of func ";
            case LinuxErrorCode.ERANGE:
                return " Math result not representable ";
            
            /* -------- Exception codes -------- */
            case LinuxErrorCode.SUCCESS:
                // From here the cases are device and capture results rather than kernel errno
                // values, and SUCCESS maps to plain text so that a successful result can also be
                // shown through the same call.
                return "Success";
            case LinuxErrorCode.OUTOFMEMORY:
                return "Out of Memory";
            case LinuxErrorCode.MAPFAILED:
                return "Camera bufffer mapping failed";
            case LinuxErrorCode.CAPTURENOTSUPPORTED:
                return "Capture is not supported by the device";
            case LinuxErrorCode.STREAMINGNOTSUPPORTED:
                return "Streaming is not supported by the device";
            case LinuxErrorCode.BGR24NOTSUPPORTED:
                return "BGR24 pixelformat is not supported by the device";
            case LinuxErrorCode.CANNOTIDENTIFY:
                return "Can not identify the device with this name";
            case LinuxErrorCode.NODEVICE:
                return "No device with this name";
            case LinuxErrorCode.INSUFFICIENTBUFFERSIZE:
                return "Not enough buffer memory on the device";
           
            default:
                // Concatenating the enum calls its ToString, which gives the member name for a
                // defined member that has no case here and the number for an undefined value; for
                // example, a cast value of 200 with no named member yields "linux c errno: 200".
                return "linux c errno: " + errno;
        }
    }
}
