namespace Ozeki
{
    /// <summary>True, False or undefined?</summary>
    public enum OzEnum_TrueFalseUndefined : byte
    {
        /// <summary>Value for the event is undefined</summary>
        [OzA_NiceTypeName("Undefined")]
        Undefined = 0x00,

        /// <summary>Value for the event is set to true</summary>
        [OzA_NiceTypeName("True")]
        True = 0x01,

        /// <summary>Value for the event is set to false</summary>
        [OzA_NiceTypeName("False")]
        False = 0x02
    }
}
