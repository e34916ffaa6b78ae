namespace Ozeki
{
    /// <summary>
    /// This enumeration represent the operating system architecture options.
    /// </summary>
    public enum OzBuildArchitecture
    {
        /// <summary>Any CPU.</summary>
        [OzA_NiceTypeName("Any CPU", LCFrist = "all")]
        AnyCpu,

        /// <summary>x64.</summary>
        [OzA_NiceTypeName("x64", LCFrist = "amd64")]
        X64,

        /// <summary>x86.</summary>
        [OzA_NiceTypeName("x86", LCFrist = "i386")]
        X86
    }
}
