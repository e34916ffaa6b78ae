/*
 * Audio data packet as a raw pointer plus byte size, with a double timestamp.
 */
using System;

namespace Ozeki.Common
{
    public struct AudioPacket
	{
		public IntPtr	DataPtr;
		public int	 DataSize;
		public double TimeStamp;
    }
}
