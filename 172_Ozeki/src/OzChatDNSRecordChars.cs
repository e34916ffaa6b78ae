namespace Ozeki
{
    /// <summary>
    /// Separators of the chat DNS text records (OzChatDNSRecord): fields by comma, relays by
    /// semicolon, lines by CR LF.
    /// </summary>
    internal static class C
    {
        public const char SemicolonChar = ';';
        public const string CR_LF = "\r\n";
    }

    internal static class C2
    {
        public const char ComaChar = ',';
        public const string CR_LF = "\r\n";
    }
}
