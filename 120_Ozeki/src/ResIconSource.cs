namespace Ozeki
{
    /// <summary>
    /// File names of the icons (embedded resources) that pages and attributes name.
    /// </summary>
    public static class ResIconSource
    {
        public const string OzConnectionManager_icon = "OzConnectionManager_icon.svg";
        public const string OzGPC_MessageTags_icon = "OzGPC_MessageTags_icon.svg";
        public const string OzGPC_RemoteAccessPage_icon = "OzGPC_RemoteAccessPage_icon.svg";
        public const string OzIcon_tech_support_028_camera = "OzIcon_tech_support_028_camera.svg";
        public const string magnifier_svg = "magnifier.svg";
    }
}
