namespace Ozeki;

/// <summary>
/// Button with which the previous page can be viewed
/// </summary>
public class OzGPC_Button_Back : OzGPC_Button
{
    /// <summary>
    /// Constructor
    /// </summary>
    public OzGPC_Button_Back() : base("Back")
    {
        // Replacing the location with the referrer leaves no new history entry; with no referrer
        // the target is empty.
        base.JS.Script.OnClick.Function.Custom = "location.replace(document.referrer);";
        // Turns off the default server send for this click, so only the custom script runs.
        base.JS.Script.OnClick.Function.SendDefault = false;

        base.CSS.Box.Height = "30px";
        base.CSS.Text.FontWeight = OzFontWeight.Bold;

        base.CSSUpdate();
    }
}
