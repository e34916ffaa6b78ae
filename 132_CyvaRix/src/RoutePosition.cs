/*
 * Positions for RouteMove: Up, Down, First and Last, valued 0 to 3.
 */
namespace CyvaRix
{
    public enum RoutePosition
    {
        Up,
        Down,
        First,
        Last,
    }
}
