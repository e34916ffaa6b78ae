using System;

namespace ozRAS
{
    /// <summary>
    /// RasDialFunc1 callback of the Windows Remote Access Service: RasDial calls it on every
    /// state change of the connection being dialled.
    /// </summary>
    public delegate void RasDialFunc1(IntPtr hrasconn, uint unMsg, Ras.RASCONNSTATE rascs, uint dwError, uint dwExtendedError);
}
