/*
 * Byte-sized pair of invert directions for SVG: BlackToWhite (0) and WhiteToBlack (1).
 */
namespace Ozeki;

public enum OzSVGInvertStyle : byte {

    BlackToWhite,

    WhiteToBlack

}
