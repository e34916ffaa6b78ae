namespace Ozeki;

/// <summary>
/// The underlying type is sbyte, and values run from 0 (OnMouseEnter) to 17 (others) in
/// declaration order.
/// </summary>
public enum OzScriptType : sbyte {

    OnMouseEnter,

    OnMouseLeave,

    OnMouseDown,

    OnClick,

    OnDoubleClick,

    OnMouseUp,

    OnMouseOver,

    OnMouseOut,

    OnKeyUp,

    OnKeyDown,

    OnKeyPress,

    OnFocus,

    OnFocusOut,

    OnChange,

    OnBlur,

    OnContextMenu,

    OnInput,

    others

}
