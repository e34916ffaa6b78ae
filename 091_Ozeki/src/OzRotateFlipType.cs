/*
 * Names the eight rotate-and-flip combinations of an image, each value from 0 to 7 carried by two
 * equivalent names with their own display text. Rotating by 180 degrees and flipping both axes
 * gives back the original image, which is why Rotate180FlipXY shares 0 with RotateNoneFlipNone;
 * every other pair is related the same way.
 */
namespace Ozeki;

public enum OzRotateFlipType {

    [OzA_NiceTypeName("No rotation and no flipping.")]
    RotateNoneFlipNone = 0,

    /// <summary>
    /// An alias of RotateNoneFlipNone: converting the value 0 back to a name may give either name,
    /// and so either display text.
    /// </summary>
    [OzA_NiceTypeName("180-degree clockwise rotation followed by a horizontal and vertical flip")]
    Rotate180FlipXY = 0,

    [OzA_NiceTypeName("90-degree clockwise rotation without flipping")]
    Rotate90FlipNone = 1,

    [OzA_NiceTypeName("270-degree clockwise rotation followed by a horizontal and vertical flip")]
    Rotate270FlipXY = 1,

    [OzA_NiceTypeName("180-degree clockwise rotation without flipping")]
    Rotate180FlipNone = 2,

    [OzA_NiceTypeName("No clockwise rotation followed by a horizontal and vertical flip")]
    RotateNoneFlipXY = 2,

    [OzA_NiceTypeName("270-degree clockwise rotation without flipping")]
    Rotate270FlipNone = 3,

    /// <summary>
    /// Equal to Rotate270FlipNone (3): flipping both axes is a 180-degree turn, and 90 plus 180
    /// makes 270.
    /// </summary>
    [OzA_NiceTypeName("90-degree clockwise rotation followed by a horizontal and vertical flip")]
    Rotate90FlipXY = 3,

    [OzA_NiceTypeName("No clockwise rotation followed by a horizontal flip")]
    RotateNoneFlipX = 4,

    [OzA_NiceTypeName("180-degree clockwise rotation followed by a vertical flip")]
    Rotate180FlipY = 4,

    [OzA_NiceTypeName("90-degree clockwise rotation followed by a horizontal flip")]
    Rotate90FlipX = 5,

    [OzA_NiceTypeName("270-degree clockwise rotation followed by a vertical flip")]
    Rotate270FlipY = 5,

    [OzA_NiceTypeName("180-degree clockwise rotation followed by a horizontal flip")]
    Rotate180FlipX = 6,

    [OzA_NiceTypeName("No clockwise rotation followed by a vertical flip")]
    RotateNoneFlipY = 6,

    [OzA_NiceTypeName("270-degree clockwise rotation followed by a horizontal flip")]
    Rotate270FlipX = 7,

    [OzA_NiceTypeName("90-degree clockwise rotation followed by a vertical flip")]
    Rotate90FlipY = 7

}
