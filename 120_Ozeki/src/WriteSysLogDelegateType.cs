namespace Ozeki
{
    /// <summary>
    /// Writer of the boot console (see OzSystemLogger.WriteSysLog).
    /// </summary>
    public delegate void WriteSysLogDelegateType(string message);
}
