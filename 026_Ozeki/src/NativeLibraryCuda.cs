/*
 * Wraps an already loaded CUDA runtime library handle. The constructor binds its exported
 * cudaGetDeviceCount function to a delegate, and Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki
{
    internal class NativeLibraryCuda : IOzNativeCuda, IDisposable
    {
        private IntPtr cudaLibraryHandle;

        public NativeLibraryCuda(IntPtr cudaHandle)
        {
            cudaLibraryHandle = cudaHandle;
                       
            // NativeLibrary.GetExport throws if the library has no such export, so construction
            // fails.
            CudaGetDeviceCount = Marshal.GetDelegateForFunctionPointer<IOzNativeCuda.cudaGetDeviceCount>(NativeLibrary.GetExport(cudaLibraryHandle, "cudaGetDeviceCount"));
        }

        public IOzNativeCuda.cudaGetDeviceCount CudaGetDeviceCount { get; }

        public void Dispose()
        {
            NativeLibrary.Free(cudaLibraryHandle);
        }
    }
}
