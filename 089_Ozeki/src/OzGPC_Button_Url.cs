/*
 * Button that sends the browser to a link when clicked. Its onclick script sets
 * window.location.href, stops propagation and turns off the default send. The constructor only
 * sets the link when both the link and the label are non-empty.
 */
namespace Ozeki;

public class OzGPC_Button_Url : OzGPC_Button
{
    public OzGPC_Button_Url()
    {}

    public OzGPC_Button_Url( string link , string label ) : base( label )
    {
        if ( !string.IsNullOrEmpty( link ) && !string.IsNullOrEmpty( label ) )
        {
            SetUrl( link );
        }
    }

    protected virtual void SetUrl( string link )
    {
        SetUrl( this , link );
    }

    public static void SetUrl( OzGPC_Button button , string link )
    {
        button.JS.Script.OnClick.Function.Custom = "window.location.href = '" + link + "';";
        button.JS.Script.OnClick.Function.IsStopPropagation = true;
        button.JS.Script.OnClick.Function.SendDefault = false;
    }
}
