namespace Ozeki
{
    /// <summary>
    /// Flags of the dlopen call (glibc's dlfcn.h) the native RSA key provider loads its library with.
    /// </summary>
    public static class OzRSAKeyProviderLinuxAndMacDllImport
    {
        /// <summary>
        /// Symbols are resolved when first called, not at load time.
        /// </summary>
        public const int RTLD_LAZY = 1;
    }
}
