namespace Ozeki
{
    /// <summary>
    /// Place, orientation and scale of a shape.
    /// </summary>
    public class XDLocation
    {
        public double ScaleFactor;

        /// <summary>
        /// The point where the shape is located
        /// </summary>
        public XDPoint Position;

        /// <summary>
        /// The orientation of the shapes
        /// </summary>
        public XDOrientation Rotations;

        /// <summary>
        /// Create a complete location object
        /// </summary>
        /// <param name="position">position from origo</param>
        /// <param name="angles">Orientation</param>
        /// <param name="scaleFactor">The scalefactor</param>
        public XDLocation(XDPoint position, XDOrientation angles, double scaleFactor)
        {
            this.Position = position;
            this.Rotations = angles;
            this.ScaleFactor = scaleFactor;
        }

        /// <summary>
        /// Zero location object
        /// </summary>
        public XDLocation()
        {
            this.Position = new XDPoint(0, 0, 0);
            this.Rotations = new XDOrientation(0, 0, 0);
            this.ScaleFactor = 1;
        }

        #region Indexed

        /// <summary>
        /// Transform a transformation matrix to an adequate location object
        /// </summary>
        /// <param name="transformationMatrix"></param>
        public void Transform(XDMatrix<double> transformationMatrix)
        {
            XDLocation l = XDTransform.GetLocation(transformationMatrix);

            this.Rotations = l.Rotations;
            this.ScaleFactor = l.ScaleFactor;
            this.Position = l.Position;
        }

        #endregion Indexed

        #region Helpers

        /// <summary>
        /// True at the origin with no rotation; ScaleFactor is not checked.
        /// </summary>
        public bool isNull
        {
            get
            {
                return Position == XDPoint.Origo && Rotations.IsNull;
            }
        }

        #endregion Helpers

        #region ToString

        /// <summary>
        /// Scale is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return "Position: " + Position.ToString() + " Rotations: " + Rotations.ToString();
        }

        #endregion ToString
    }
}
