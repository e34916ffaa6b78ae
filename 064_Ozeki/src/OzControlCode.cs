namespace Ozeki
{
    /// <summary>
    /// Control bytes that end the PDUs of line based protocols.
    /// </summary>
    public static class OzControlCode
    {
        public const byte LF = 10;
    }
}
