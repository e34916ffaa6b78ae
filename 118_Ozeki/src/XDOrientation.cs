namespace Ozeki
{
    /// <summary>
    /// Rotations about the X, Y and Z axes, applied in that order by XDObject.UpdateLocation.
    /// </summary>
    public class XDOrientation
    {
        public OzRotation RotateAroundX;

        public OzRotation RotateAroundY;

        public OzRotation RotateAroundZ;

        public XDOrientation(OzRotation x, OzRotation y, OzRotation z)
        {
            RotateAroundX = x;
            RotateAroundY = y;
            RotateAroundZ = z;
        }

        /// <summary>
        /// Angles in degrees.
        /// </summary>
        public XDOrientation(double x, double y, double z)
            : this(OzRotation.Degrees(x), OzRotation.Degrees(y), OzRotation.Degrees(z))
        {
        }

        public bool IsNull
        {
            get { return RotateAroundX.IsNull && RotateAroundY.IsNull && RotateAroundZ.IsNull; }
        }

        public override string ToString()
        {
            return "X: " + RotateAroundX + " Y: " + RotateAroundY + " Z: " + RotateAroundZ;
        }
    }
}
