/*
 * Directions for moves: eight pan/tilt directions, zoom In and Out, and None.
 */
namespace Ozeki.Camera
{
    public enum MoveDirection
    {
        Right = 0, Left = 1, Up = 2, Down = 3,
        LeftUp = 4, RightUp = 5, LeftDown = 6, RightDown = 7,
        In = 8, Out = 9, None = 10
    }
}
