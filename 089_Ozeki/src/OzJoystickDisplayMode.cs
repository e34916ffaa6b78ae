/*
 * Two display shapes: Circle as the zero default, and Square.
 */
namespace Ozeki;

public enum OzJoystickDisplayMode : byte
{
    Circle = 0,
    Square
}
