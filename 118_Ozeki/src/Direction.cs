/*
 * Groups direction enumerations as nested types. Direction2D, Direction3D and DirectionRadial each
 * declare their own Name, which hides Direction.Name rather than extending it, so these are
 * unrelated enums: Direction.Name.LEFT is 0 but Direction2D.Name.LEFT is 2, and casting between
 * them changes meaning.
 */
namespace Ozeki
{
    public class Direction
    {
        /// <summary>
        /// Stored as a byte; each member carries an OzA_NiceTypeName attribute holding its text
        /// form.
        /// </summary>
        public enum Name : byte
        {
            [OzA_NiceTypeName("Left")]
            LEFT,
            [OzA_NiceTypeName("Right")]
            RIGHT,
            [OzA_NiceTypeName("Min")]
            MIN,
            [OzA_NiceTypeName("Max")]
            MAX,
            [OzA_NiceTypeName("Undefined")]
            UNDEFINED
        }
    }

    public class Direction2D : Direction
    {
        public enum Name
        {
            UP,
            DOWN,
            LEFT,
            RIGHT,
            LEFT_UP,
            RIGHT_UP,
            LEFT_DOWN,
            RIGHT_DOWN,
            DEFAULT
        }
    }

    public class Direction3D : Direction
    {
        public enum Name
        {
            UP,
            DOWN,
            LEFT,
            RIGHT,
            LEFT_UP,
            RIGHT_UP,
            LEFT_DOWN,
            RIGHT_DOWN,
            FORWARD,
            BACKWARD
        }

        public enum Rotate
        {
            YZ_UP,
            YZ_DOWN,
            XY_RIGHT,
            XY_LEFT,
            XZ_RIGHT,
            XZ_LEFT
        }

        /// <summary>
        /// Members are not in a sorted order and each value is its position, so bot_center is 0 and
        /// bot_NE is 23; inserting or reordering members changes stored values.
        /// </summary>
        public enum ViewPoint
        {
            bot_center,
            bot_E,
            bot_SW,
            bot_S,
            bot_SE,
            bot_NW,
            mid_S,
            bot_W,
            mid_E,
            mid_NE,
            mid_NW,
            mid_SW,
            mid_SE,
            mid_W,
            top_center,
            top_N,
            top_NE,
            top_NW,
            top_W,
            top_E,
            top_S,
            top_SE,
            top_SW,
            bot_NE
        }
    }

    /// <summary>
    /// Unlike its neighbours, this does not derive from Direction and declares no enum.
    /// </summary>
    public class DirectionLinear
    {
        //none currently
    }

    public class DirectionRadial : Direction
    {
        public enum Name
        {
            CW,
            CCW
        }
    }
}
