namespace Ozeki
{
    /// <summary>
    /// Which build of the native inference libraries to load.
    /// </summary>
    public enum OzEnum_AICPUType
    {
        /// <summary>
        /// CUDA when an NVidia GPU is found, otherwise AVX2.
        /// </summary>
        [OzA_NiceTypeName("Auto")]
        Auto,
        /// <summary>
        /// CPU only, with AVX2 instructions.
        /// </summary>
        [OzA_NiceTypeName("AVX2 (CPU)")]
        AVX2,
        /// <summary>
        /// NVidia GPU with CUDA 12.
        /// </summary>
        [OzA_NiceTypeName("CUDA 12 (NVidia GPU)")]
        CUDA12,
    }
}
