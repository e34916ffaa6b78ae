/*
 * Move is 0 and the default; Copy is 1.
 */
namespace CyvaRix
{
    public enum RouteMode
    {
        Move,
        Copy,
    }
}
