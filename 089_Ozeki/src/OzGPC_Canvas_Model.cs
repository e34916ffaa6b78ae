/*
 * Renders a control as an empty canvas element: the id first, then class, enabled, visibility, CSS
 * and JS attributes in that order.
 */
using System.Text;

namespace Ozeki;

public class OzGPC_Canvas_Model : OzGPC_Model
{
    public override string GetHTML( OzHttpRequestParams req = null )
    {
        StringBuilder sb = new StringBuilder();

        sb.Append( "<canvas id='" ).Append( ID ).Append( "'" );

        Append( sb , Class );
        Append( sb , Enabled );
        Append( sb , Visibility );
        Append( sb , CSS );
        Append( sb , JS );

        sb.Append( "></canvas>" );

        return sb.ToString();
    }
}
