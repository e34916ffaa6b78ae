/*
 * Holds a rotation degree and its Min and Max bounds as plain settable values; nothing here keeps
 * Degree within them.
 */
namespace Ozeki;

public class OzGPC_ImageRotater_Model: OzGPC_Container_Model
{
    public int Degree { get; set; }
    public int Min { get; set; }
    public int Max { get; set; }
}
