using System;
using System.Runtime.InteropServices;

namespace Ozeki
{
    /// <summary>
    /// Interface for backend implementations of native API methods.
    /// </summary>
    internal interface IOzNativeCuda : IDisposable
    {

        /// <summary>
        /// Returns the number of CUDA-capable devices
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int cudaGetDeviceCount(out int count);
        /// <summary>
        /// Returns the number of CUDA-capable devices
        /// </summary>
        IOzNativeCuda.cudaGetDeviceCount CudaGetDeviceCount { get; }
    }
}
