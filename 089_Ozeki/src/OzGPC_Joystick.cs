/*
 * A 258px canvas joystick drawn entirely by client script. The display mode chooses the circle or
 * square drawing function, both for the initial OnLoad draw at the centre and for each SetPosition
 * update sent over the socket.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_Joystick : OzGPC_Canvas
{
    public OzJoystickDisplayMode JoystickDisplayMode { get; set; }

    protected override List<OzHtmlHead> HeadElements()
    {
        return new List<OzHtmlHead>() { new OzHtmlHead_Script( "Joystick.js" ) };
    }

    public OzGPC_Joystick( OzJoystickDisplayMode displayMode = OzJoystickDisplayMode.Circle )
    {
        SocketLinkEnabled = true;
        JoystickDisplayMode = displayMode;

        CSS.Box.Width = "258px";
        CSS.Box.Height = "258px";
        CSSUpdate();

        if ( displayMode == OzJoystickDisplayMode.Circle )
        {
            OnLoad = "DrawJoystickCircle('" + ID + "', 128, 128, 0);";
        }
        else
        {
            OnLoad = "DrawJoystickSquare('" + ID + "', 128, 128, 0);";
        }
    }

    public void SetPosition( int x , int y , bool b )
    {
        int ii_b = ( b ? 1 : 0 );

        // Converts centred coordinates to canvas pixels around 128 and flips y, since canvas y
        // grows downward; for example (10, 20) becomes (138, 108). The flag b is sent as 1 or 0.
        int x1 = x + 128;
        int y1 = -y + 128;

        if ( JoystickDisplayMode == OzJoystickDisplayMode.Circle )
        {
            Socket.Execute( "DrawJoystickCircle('" + ID + "', " + x1.ToString() + "," + y1.ToString() + "," + ii_b.ToString() + ");" );
        }
        else
        {
            Socket.Execute( "DrawJoystickSquare('" + ID + "', " + x1.ToString() + "," + y1.ToString() + "," + ii_b.ToString() + ");" );
        }
    }
}
