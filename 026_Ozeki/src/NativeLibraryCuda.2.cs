/*
 * Wraps an already loaded CUDA runtime library handle. The constructor binds its
 * cudaGetDeviceCount export to a delegate, and Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Ozeki;
using LLama.Native;

namespace Ozeki
{
	internal class NativeLibraryCuda : IOzNativeCuda, IDisposable
	{
		private IntPtr g;

		public NativeLibraryCuda(IntPtr cudaHandle)
		{
			g = cudaHandle;
			CudaGetDeviceCount = Marshal.GetDelegateForFunctionPointer<IOzNativeCuda.cudaGetDeviceCount>(NativeLibrary.GetExport(g, "cudaGetDeviceCount"));
		}

		public IOzNativeCuda.cudaGetDeviceCount CudaGetDeviceCount { get; }

		public void Dispose()
		{
			NativeLibrary.Free(g);
		}
	}
}
