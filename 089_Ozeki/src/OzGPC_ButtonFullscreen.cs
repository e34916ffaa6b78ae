/*
 * Image button that calls the client SetFullscreen with a control's ID, inserted unquoted into the
 * script, e.g. SetFullscreen(main);.
 */
namespace Ozeki;

public class OzGPC_ButtonFullscreen : OzGPC_ButtonWithImage
{
    public OzGPC_ButtonFullscreen( OzGPC gpcToFullscreen ,string name = "Fullscreen" ) : this( gpcToFullscreen.ID , name ) {}

    public OzGPC_ButtonFullscreen( string id , string name = "Fullscreen" ) : base( "fullscreen.svg" , name , "20px" , "20px" )
    {
        Class = "OzBlueControlButton OzControlButton";
        JS.Script.OnClick.Function = new OzJSFunction( "SetFullscreen(" + id + ");" );
    }
}
