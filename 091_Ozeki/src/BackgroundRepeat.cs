namespace Ozeki
{
    /// <summary>
    /// How a background image is repeated. Each member carries its stylesheet value.
    /// </summary>
    public enum BackgroundRepeat
    {
        [OzA_NiceTypeName("repeat")]
        Repeat = 0,

        [OzA_NiceTypeName("repeat-x")]
        RepeatX = 1,

        [OzA_NiceTypeName("repeat-y")]
        RepeatY = 2,

        [OzA_NiceTypeName("no-repeat")]
        NoRepeat = 3,

        [OzA_NiceTypeName("space")]
        Space = 4,

        [OzA_NiceTypeName("round")]
        Round = 5,

        [OzA_NiceTypeName("initial")]
        Initial = 6,

        [OzA_NiceTypeName("inherit")]
        Inherit = 7,
    }
}
