namespace Ozeki
{
    /// <summary>
    /// Number picker types.
    /// </summary>
    public enum NumberPickerType : byte
    {
        /// <summary>Integers.</summary>
        [OzA_NiceTypeName("integer")]
        Integer,

        /// <summary>Double.</summary>
        [OzA_NiceTypeName("double")]
        Double
    }
}
