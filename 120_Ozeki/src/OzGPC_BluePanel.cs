namespace Ozeki;

/// <summary>
/// Represents a GUI panel that displays items in a column layout with a blue gradient background.
/// </summary>
public class OzGPC_BluePanel : OzGPC_List {
    /// <summary>
    /// Represents a GUI panel that displays items in a column layout with a blue gradient background.
    /// </summary>
    public OzGPC_BluePanel() {
        // The gradient draws a blue band at the top and bottom 26px with a thin white line just
        // above the bottom edge, around a light grey middle.
        CSS.Background.Background = "-webkit-linear-gradient(bottom, #cbd6fe 0, #f1f3f6 26px, #f1f3f6 calc(100% - 26px), #cad5fe calc(100% - 4px), white calc(100% - 2px), white 100%)";
        CSS.Border.Radius = "10px";
        CSS.Border.Bottom = "2px solid #bac3e2";
        CSS.Box.Flex = "1";
        CSSUpdate();
    }
}
