/*
 * Enumerates mouse cursor kinds with fixed values 0 to 37 in declaration order, so a stored number
 * keeps its meaning only while this numbering stays unchanged.
 */
namespace Ozeki
{
    /// <summary>
    /// Mouse cursor shown over the element. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUICursor
    {
        /// <summary>
        /// Auto is 0, the default value of the enum, so an unset field of this type means auto.
        /// </summary>
        [OzA_NiceTypeName("auto")]
        Auto = 0,

        [OzA_NiceTypeName("default")]
        Default = 1,

        [OzA_NiceTypeName("alias")]
        Alias = 2,

        [OzA_NiceTypeName("all-scroll")]
        AllScroll = 3,

        [OzA_NiceTypeName("cell")]
        Cell = 4,

        [OzA_NiceTypeName("context-menu")]
        ContextMenu = 5,

        [OzA_NiceTypeName("col-resize")]
        ColResize = 6,

        [OzA_NiceTypeName("copy")]
        Copy = 7,

        [OzA_NiceTypeName("crosshair")]
        Crosshair = 8,

        /// <summary>
        /// The resize cursors come in three groups: single edges (n, e, s, w), corners (ne, nw, se,
        /// sw) and two-way axes (ew, ns, nesw, nwse).
        /// </summary>
        [OzA_NiceTypeName("e-resize")]
        EResize = 9,

        [OzA_NiceTypeName("ew-resize")]
        EWResize = 10,

        /// <summary>
        /// Grab and Grabbing form a pair, shown before and during a drag respectively.
        /// </summary>
        [OzA_NiceTypeName("grab")]
        Grab = 11,

        [OzA_NiceTypeName("grabbing")]
        Grabbing = 12,

        [OzA_NiceTypeName("help")]
        Help = 13,

        [OzA_NiceTypeName("move")]
        Move = 14,

        [OzA_NiceTypeName("n-resize")]
        NResize = 15,

        [OzA_NiceTypeName("ne-resize")]
        NEResize = 16,

        [OzA_NiceTypeName("nesw-resize")]
        NESWResize = 17,

        [OzA_NiceTypeName("ns-resize")]
        NSResize = 18,

        [OzA_NiceTypeName("nw-resize")]
        NWResize = 19,

        [OzA_NiceTypeName("nwse-resize")]
        NWSEResize = 20,

        [OzA_NiceTypeName("no-drop")]
        NoDrop = 21,

        /// <summary>
        /// None hides the cursor over the element.
        /// </summary>
        [OzA_NiceTypeName("none")]
        None = 22,

        [OzA_NiceTypeName("not-allowed")]
        NotAllowed = 23,

        [OzA_NiceTypeName("pointer")]
        Pointer = 24,

        [OzA_NiceTypeName("progress")]
        Progress = 25,

        [OzA_NiceTypeName("row-resize")]
        RowResize = 26,

        [OzA_NiceTypeName("s-resize")]
        SResize = 27,

        [OzA_NiceTypeName("se-resize")]
        SEResize = 28,

        [OzA_NiceTypeName("sw-resize")]
        SWResize = 29,

        [OzA_NiceTypeName("text")]
        Text = 30,

        [OzA_NiceTypeName("vertical-text")]
        VerticalText = 31,

        [OzA_NiceTypeName("w-resize")]
        WResize = 32,

        [OzA_NiceTypeName("wait")]
        Wait = 33,

        [OzA_NiceTypeName("zoom-in")]
        ZoomIn = 34,

        [OzA_NiceTypeName("zoom-out")]
        ZoomOut = 35,

        /// <summary>
        /// Initial and Inherit are the general stylesheet keywords rather than cursor shapes. They
        /// reset the property to its default or take the parent element's value.
        /// </summary>
        [OzA_NiceTypeName("initial")]
        Initial = 36,

        [OzA_NiceTypeName("inherit")]
        Inherit = 37,
    }
}
