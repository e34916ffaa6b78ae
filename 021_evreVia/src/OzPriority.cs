namespace evreVia
{
    /// <summary>
    /// MMS priority values as the MMS encapsulation codes them (X-Mms-Priority).
    /// </summary>
    public static class OzPriority
    {
        public const char OZPRIORITY_LOW = (char)128;
        public const char OZPRIORITY_NORMAL = (char)129;
        public const char OZPRIORITY_HIGH = (char)130;
    }
}
