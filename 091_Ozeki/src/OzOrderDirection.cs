namespace Ozeki
{
    /// <summary>Order by direction.</summary>
    public enum OzOrderDirection : sbyte
    {
        /// <summary>Not ordered.</summary>
        [OzA_NiceTypeName("None")]
        None = 0x00,

        /// <summary>Order is ascending.</summary>
        [OzA_NiceTypeName("Ascending")]
        Ascending = 0x01,

        /// <summary>Order is descening.</summary>
        [OzA_NiceTypeName("Descending")]
        Descending = 0x02
    }
}
