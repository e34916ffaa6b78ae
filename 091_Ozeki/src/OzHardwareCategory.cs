namespace Ozeki
{
    /// <summary>Hardware category</summary>
    public enum OzHardwareCategory : sbyte
    {
        /// <summary>Unknown</summary>
        [OzA_Icon("unknown_icon_mini.png")]
        Unknown = 0,

        /// <summary>Tablet</summary>
        [OzA_Icon("tablet_icon_mini.png")]
        Tablet = 1,

        /// <summary>Mobile phone</summary>
        [OzA_Icon("mobilephone_icon_mini.png")]
        MobilePhone = 2,

        /// <summary>Embeded PC</summary>
        [OzA_Icon("embeddedPC_icon_mini.png")]
        EmbeddedPC = 3,

        /// <summary>Desktop PC</summary>
        [OzA_Icon("desktopPC_icon_mini.png")]
        DesktopPC = 4,

        /// <summary>Server PC</summary>
        [OzA_Icon("serverPC_icon_mini.png")]
        ServerPC = 5,

        /// <summary>Laptop</summary>
        [OzA_Icon("laptop_icon_mini.png")]
        Laptop = 6
    }
}
