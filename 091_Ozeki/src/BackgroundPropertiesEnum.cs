/*
 * Enumerates background rules; the members have no explicit values, so they are numbered 0 to 9 in
 * declaration order.
 */
namespace Ozeki
{
    /// <summary>
    /// Background rules of BackgroundProperties. Each member carries its stylesheet property name.
    /// </summary>
    public enum BackgroundPropertiesEnum
    {
        [OzA_NiceTypeName("background")]
        Background,

        [OzA_NiceTypeName("background-attachment")]
        Attachment,

        [OzA_NiceTypeName("background-color")]
        Color,

        [OzA_NiceTypeName("background-image")]
        Image,

        [OzA_NiceTypeName("background-position")]
        Position,

        [OzA_NiceTypeName("background-repeat")]
        Repeat,

        [OzA_NiceTypeName("background-clip")]
        Clip,

        [OzA_NiceTypeName("background-origin")]
        Origin,

        [OzA_NiceTypeName("background-size")]
        Size,

        /// <summary>
        /// Carries the same name as Background, so two members map to the one property
        /// "background".
        /// </summary>
        [OzA_NiceTypeName("background")]
        LinearGradienColor,
    }
}
