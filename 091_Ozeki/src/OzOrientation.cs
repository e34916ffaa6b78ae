namespace Ozeki
{
    /// <summary>Horizontal or vertical orientation.</summary>
    public enum OzOrientation : byte
    {
        /// <summary>Horizontal orientation.</summary>
        [OzA_NiceTypeName("Horizontal")]
        Horizontal = 0,

        /// <summary>Vertical orientation.</summary>
        [OzA_NiceTypeName("Vertical")]
        Vertical = 1
    }
}
