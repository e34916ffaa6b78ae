namespace Ozeki
{
    /// <summary>
    /// This enumeration represents the operting system types.
    /// </summary>
    public enum OsType
    {
        /// <summary>MS Windows operating systems</summary>
        Win,

        /// <summary>Linux operating systems</summary>
        Linux,

        /// <summary>OS X operating systems</summary>
        OSX,

        /// <summary>Android operating systems</summary>
        Android,

        /// <summary>IOS (iPhone) operating systems</summary>
        iOS,

        /// <summary>Unknown operating systems</summary>
        Unknown
    }
}
