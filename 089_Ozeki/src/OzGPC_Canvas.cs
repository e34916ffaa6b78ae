/*
 * A bare control rendered by OzGPC_Canvas_Model as an HTML canvas.
 */
namespace Ozeki;

[ OzA_Model( typeof( OzGPC_Canvas_Model ) , "Canvas" ) ]
public class OzGPC_Canvas : OzGPC
{
    public OzGPC_Canvas() : base()
    {}
}
