/*
 * Describes movement paths: the empty MovementPath base has an arc form, which holds a center
 * point and a rotation sense that defaults to clockwise, and an empty straight-line form.
 */
namespace Ozeki
{
    public class MovementPath
    {
        //none currently
    }

    public class MovementPathArc : MovementPath
    {
        public DirectionRadial.Name MovementDirection;

        public XDPoint ArcCenter;

        public MovementPathArc(XDPoint arcCenter, DirectionRadial.Name direction = DirectionRadial.Name.CW)
        {
            ArcCenter = arcCenter;
            MovementDirection = direction;
        }
    }

    public class MovementPathStraightLine : MovementPath
    {
        //none currently
    }
}
