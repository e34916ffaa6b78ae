namespace evreVia
{
    /// <summary>
    /// MMS message class values as the MMS encapsulation codes them (X-Mms-Message-Class).
    /// </summary>
    public static class OzMessageClass
    {
        public const char OZMESSAGECLASS_PERSONAL = (char)128;
        public const char OZMESSAGECLASS_ADVERTISMENT = (char)129;
        public const char OZMESSAGECLASS_INFORMATIONAL = (char)130;
        public const char OZMESSAGECLASS_AUTO = (char)131;
    }
}
