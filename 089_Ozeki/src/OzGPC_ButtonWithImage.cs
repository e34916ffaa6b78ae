/*
 * Builds a button whose HTML is an image of the given size followed by a label that takes the
 * remaining width, minus a 5px gap.
 */
namespace Ozeki;

public class OzGPC_ButtonWithImage : OzGPC_Button
{
    public OzGPC_ButtonWithImage( string image , string label , string width = "20px" , string height = "20px" ) : base( "<img src='" + image + "' style='width: " + width + "; height: " + height + ";'> <label style='width: calc(100% - " + width + " - 5px); margin-left: 5px; text-align: left;'>" + label + "</label>" )
    {}
}
