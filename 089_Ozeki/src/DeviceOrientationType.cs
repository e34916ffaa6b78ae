/*
 * Byte-sized screen orientation values, with Undefined as the zero default.
 */
namespace Ozeki;

public enum DeviceOrientationType : byte
{
    Undefined = 0,
    Portrait_primary,
    Portrait_secondary,
    Landscape_primary,
    Landscape_secondary
}
