/*
 * Declares the native wave-in capability record, laid out in sequence with the device name as an
 * inline 32-character string, along with the delegate signatures for wave driver callbacks and
 * buffer-fill notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
	#region WAVEINCAPS

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct WAVEINCAPS
	{
		public short wMid;
		public short wPid;
		public int vDriverVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string szPname;
		public SupportedWaveFormat dwFormats;
		public short wChannels;
		public short wReserved1;
	}

	#endregion

	internal delegate void WaveCallback(IntPtr hWaveOut, WaveMessage message, IntPtr dwInstance, WaveHeader wavhdr, IntPtr dwReserved);
	internal delegate void BufferFillEventHandler(IntPtr data, int size);
}
