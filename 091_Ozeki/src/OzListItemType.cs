namespace Ozeki
{
    /// <summary>
    /// List item orientation types.
    /// </summary>
    public enum OzListItemType : sbyte
    {
        /// <summary>The content of the list item and container are not stretched in any dimensions.</summary>
        [OzA_NiceTypeName("Horizontal, Not Stretched")]
        Horizontal = 0,

        /// <summary>The content of the list item and container are all stretched.</summary>
        [OzA_NiceTypeName("Horizontal, Stretched Container and Item")]
        Horizontal_Stretched = 1,

        /// <summary>The content of the list item and container are fully flexible.</summary>
        [OzA_NiceTypeName("Horizontal, Full flex")]
        Horizontal_Flex = 2,

        /// <summary>The content of the list item and container are not stretched in any dimensions.</summary>
        [OzA_NiceTypeName("Vertical, Not Stretched")]
        Vertical = 3,

        /// <summary>The container of the list item is stretched.</summary>
        [OzA_NiceTypeName("Vertical, Stretched Container")]
        Vertical_Stretched = 4,

        /// <summary>The content of the list item and container are fully flexible.</summary>
        [OzA_NiceTypeName("Vertical, Full flex")]
        Vertical_Flex = 5,

        /// <summary>The orientation is undefined.</summary>
        [OzA_NiceTypeName("Undefined")]
        Undefined = 6
    }
}
