/*
 * Builds 4×4 homogeneous matrices for translation, reflection and rotation, and reads a location
 * back out of such a matrix. GetLocation pushes reference geometry through the matrix: the origin
 * gives the offset, a unit cube's width gives the scale, and the tips of the three axis normals,
 * with the offset removed, each give one axis-angle rotation. GetRotationsAboutAxes turns each
 * axis-angle rotation into three angles. The builders for arbitrary planes and axes move to the
 * origin, apply a matrix about the origin, then move back. OzRotation.Value is read as degrees
 * when building matrices, but the decomposed angles come back in radians.
 */
using System;

namespace Ozeki
{

    public static class XDTransform
    {

        public static XDLocation GetLocation(XDMatrix<double> matrix)
        {
            XDPoint offset = GetOffset(matrix);
            double scaleFactor = GetScaleFactor(matrix);
            // The offset must be computed first, because the orientation step subtracts it from
            // the transformed axis tips.
            XDOrientation orientation = GetOrentation(matrix, offset);
            return new XDLocation(offset, orientation, scaleFactor);
        }

        private static XDPoint GetOffset(XDMatrix<double> matrix)
        {
            XDObject o = new XDObject();
            XDPoint p0 = XDPoint.Origo;
            o.AddPoint(p0);
            o.ApplyTransformation(matrix);
            // Returns the same point instance that was added to the object, read after the
            // object's transformation has been applied.
            return p0;
        }

        private static double GetScaleFactor(XDMatrix<double> matrix)
        {
            XDObject_Cube cube = XDObject_Cube.UnitCube;
            double unitCubeWidth = cube.WIDTH;
            cube.ApplyTransformation(matrix);
            // The ratio of the cube's width after the transformation to its width before it. If
            // the transformed WIDTH is twice the original, the result is 2.
            return cube.WIDTH / unitCubeWidth;
        }

        private static XDOrientation GetOrentation(XDMatrix<double> matrix, XDPoint offset)
        {
            XDObject o = new XDObject();
            XDPoint p0 = XDLine.NormalX.B;
            o.AddPoint(p0);
            XDPoint p1 = XDLine.NormalY.B;
            o.AddPoint(p1);
            XDPoint p2 = XDLine.NormalZ.B;
            o.AddPoint(p2);
            o.ApplyTransformation(matrix);
            // Subtracting the transformed origin removes the translation, so only the matrix's
            // linear part is left between each original tip and its image.
            p0 -= offset;
            p1 -= offset;
            p2 -= offset;
            OzRotation[] fiX = GetRotations(XDLine.NormalX.B, p0);
            OzRotation[] fiY = GetRotations(XDLine.NormalY.B, p1);
            OzRotation[] fiZ = GetRotations(XDLine.NormalZ.B, p2);
            // Each array is ordered teta, psi, fi. The orientation combines teta from the X and Z
            // tips, psi from the Z and Y tips, and fi from the Y tip alone.
            return new XDOrientation(fiX[0] + fiZ[0], fiZ[1] + fiY[1], fiY[2]);
        }

        private static OzRotation[] GetRotations(XDPoint p0, XDPoint p1)
        {
            XDVector<double> v0 = XDVector<double>.GetVector(p0);
            XDVector<double> v1 = XDVector<double>.GetVector(p1);
            // The cross product of the original and transformed vectors is the axis that turns one
            // into the other, and GetAngle supplies how far to turn. Parallel vectors give a zero
            // axis.
            XDVector<double> vector = XDVector<double>.CrossProduct(v0, v1);
            OzRotation angle = XDVector<double>.GetAngle(v0, v1);
            return GetRotationsAboutAxes(vector, angle);
        }

        private static OzRotation[] GetRotationsAboutAxes(XDVector<double> vector, OzRotation angle)
        {
            // angle.Value is taken as degrees here, while the three angles returned are tagged as
            // radians.
            double s = System.Math.Sin(1*(System.Math.PI/180.0) * angle.Value);
            double c = System.Math.Cos(1*(System.Math.PI/180.0) * angle.Value);
            double c1 = 1 - c;

            vector.Normalize();
            double psi; double fi; double teta;
            // This expression is the sine of fi, the middle angle, as the final branch's Asin
            // shows. Past ±0.998, fi is near ±90°, where the general formulas break down. For
            // example, axis (0,0,1) at 90° gives s=1 and c1=1, so the test equals 1, and this
            // branch yields psi=0, fi=π/2, teta=0.
            if ((vector[0] * vector[1] * c1 + vector[2] * s).CompareTo(0.998) > 0)
            {
                // Near the singularity only one angle can be recovered, so teta is pinned to 0 and
                // psi takes the whole turn, from the half-angle form.
                psi = 2 * System.Math.Atan2(vector[0] * System.Math.Sin(1*(System.Math.PI/180.0)*angle.Value / 2.0), System.Math.Cos(1*(System.Math.PI/180.0)*angle.Value / 2.0));
                fi = System.Math.PI / 2.0;
                teta = 0.0;
            }
            else if ((vector[0] * vector[1] * c1 + vector[2] * s).CompareTo(-0.998) < 0)
            {
                psi = -2 * System.Math.Atan2(vector[0] * System.Math.Sin(1*(System.Math.PI/180.0)*angle.Value / 2.0), System.Math.Cos(1*(System.Math.PI/180.0)*angle.Value / 2.0));
                fi = -System.Math.PI / 2.0;
                teta = 0.0;
            }
            else
            {
                // General case. For example, axis (1,0,0) at 90° gives s=1, c=0 and a test of 0,
                // so psi=atan2(0,1)=0, fi=asin(0)=0 and teta=atan2(1,0)=π/2.
                psi = System.Math.Atan2(vector[1] * s - vector[0] * vector[2] * c1, 1 - (vector[1] * vector[1] + vector[2] * vector[2]) * c1);
                fi = System.Math.Asin(vector[0] * vector[1] * c1 + vector[2] * s);
                teta = System.Math.Atan2(vector[0] * s - vector[1] * vector[2] * c1, 1 - (vector[0] * vector[0] + vector[2] * vector[2]) * c1);
            }
            // The order teta, psi, fi is what GetOrentation indexes as [0], [1], [2].
            return new OzRotation[] { new OzRotation(teta, OzRotationUnit.Name.Radian), new OzRotation(psi, OzRotationUnit.Name.Radian), new OzRotation(fi, OzRotationUnit.Name.Radian) };
        }


        /// <summary>
        /// Maps an angle into the quadrant given by the signs of p0 and p1, and returns the result
        /// in degrees. For example, 30 with p0=-1 and p1=1 lands in quadrant 2 and becomes 150.
        /// Quadrant 1 returns the same instance unchanged.
        /// </summary>
        private static OzRotation GetRotation(OzRotation rotation, double p0, double p1)
        {
            OzRotation r = null;
            int plane_number = GetPlaneNumber(p0, p1);
            switch (plane_number)
            {
                case 1: return rotation;
                case 2:     r = new OzRotation(180.0 - rotation.Value, OzRotationUnit.Name.Degrees); break;
                case 3:     r = new OzRotation(-180.0 + rotation.Value, OzRotationUnit.Name.Degrees); break;
                case 4:     r = new OzRotation(0.0 - rotation.Value, OzRotationUnit.Name.Degrees); break;
            }
            return r;
        }

        /// <summary>
        /// Zero counts as non-negative, so (0,0) is quadrant 1 and (0,-1) is quadrant 4.
        /// </summary>
        private static int GetPlaneNumber(double p0, double p1)
        {
            if (p0 >= 0.0 && p1 >= 0.0) { return 1; }
            else if (p0 < 0.0 && p1 >= 0.0) { return 2; }
            else if (p0 < 0.0 && p1 < 0.0) { return 3; }
            else { return 4; }
        }

        /// <summary>
        /// Homogeneous translation. As written, the shift sits in the fourth column, so the matrix
        /// acts on column vectors (x, y, z, 1).
        /// </summary>
        public static XDMatrix<double> MoveBy(XDPoint d)
        {
            // A null point gives a null matrix instead of an exception.
            if (d is not null)
            {
                return new XDMatrix<double>(4)
                {
                    new XDVector<double>(4) { 1.0, 0.0, 0.0, d.X},
                    new XDVector<double>(4) { 0.0, 1.0, 0.0, d.Y},
                    new XDVector<double>(4) { 0.0, 0.0, 1.0, d.Z},
                    new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
                }; 
            }
            else { return null; }
        }

        /// <summary>
        /// Negates Z only. X, Y and the homogeneous component pass through unchanged.
        /// </summary>
        public static XDMatrix<double> ReflectionAboutXYPlane()
        {
            return new XDMatrix<double>(4)
            {
                new XDVector<double>(4) { 1.0, 0.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, 1.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, -1.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }

        /// <summary>
        /// Negates X only.
        /// </summary>
        public static XDMatrix<double> ReflectionAboutYZPlane()
        {
            return new XDMatrix<double>(4)
            {
                new XDVector<double>(4) { -1.0, 0.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, 1.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 1.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }

        /// <summary>
        /// Negates Y only.
        /// </summary>
        public static XDMatrix<double> ReflectionAboutXZPlane()
        {
            return new XDMatrix<double>(4)
            {
                new XDVector<double>(4) { 1.0, 0.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, -1.0, 0.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 1.0, 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }

        /// <summary>
        /// Householder reflection I − 2nnᵀ across a plane through the origin with normal (cx, cy,
        /// cz). The normal must be unit length for this to be a pure reflection. For example,
        /// (0,0,1) reproduces ReflectionAboutXYPlane.
        /// </summary>
        public static XDMatrix<double> ReflectionAboutArbitraryPlane(double cx, double cy, double cz)
        {
            return new XDMatrix<double>(4)
            {
                new XDVector<double>(4) { 1.0 - 2.0 * System.Math.Pow(cx, 2.0), -2.0*cx*cy, -2.0*cx*cz, 0.0 },
                new XDVector<double>(4) { -2.0*cx*cy, 1.0 - 2.0 * System.Math.Pow(cy, 2.0), -2.0*cy*cz, 0.0 },
                new XDVector<double>(4) { -2.0 * cz * cx, -2.0 * cy * cz, 1.0 - 2.0 * System.Math.Pow(cz, 2.0), 0.0 },
                new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }

        public static XDMatrix<double> ReflectionAboutArbitraryPlane(XDPoint p0, XDPoint p1, XDPoint p2)
        {
            XDPoint a = p1 - p0;
            XDPoint b = p2 - p0;
            // The normal of the plane through the three points. Collinear points give a zero cross
            // product, so they define no plane.
            XDPoint c = a.CrossProduct(b);
            c = c.GetNormal();
            // For column vectors the rightmost factor acts first: shift p0 to the origin, reflect,
            // then shift back.
            return MoveBy(p0) * ReflectionAboutArbitraryPlane(c.Get(Axs.Name.X), c.Get(Axs.Name.Y), c.Get(Axs.Name.Z)) * MoveBy(-1.0 * p0);
        }

        /// <summary>
        /// Standard right-handed rotation matrices, built from a precomputed sine and cosine that
        /// are passed in that order.
        /// </summary>
        private static XDMatrix<double> RotateAroundXAxis(double sinFi, double cosFi)
        {
            return new XDMatrix<double>(4) { 
            new XDVector<double>(4) { 1.0, 0.0, 0.0, 0.0 },
            new XDVector<double>(4) { 0.0, cosFi, -sinFi, 0.0 },
            new XDVector<double>(4) { 0.0, sinFi, cosFi, 0.0 },
            new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }
        private static XDMatrix<double> RotateAroundYAxis(double sinFi, double cosFi)
        { 
            return new XDMatrix<double>(4) { 
            new XDVector<double>(4) { cosFi, 0.0, sinFi, 0.0 },
            new XDVector<double>(4) { 0.0, 1.0, 0.0, 0.0 },
            new XDVector<double>(4) { -sinFi, 0.0, cosFi, 0.0 },
            new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }
        private static XDMatrix<double> RotateAroundZAxis(double sinFi, double cosFi)
        { 
            return new XDMatrix<double>(4) { 
            new XDVector<double>(4) { cosFi, -sinFi, 0.0, 0.0 },
            new XDVector<double>(4) { sinFi, cosFi, 0.0, 0.0 },
            new XDVector<double>(4) { 0.0, 0.0, 1.0, 0.0 },
            new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }
        /// <summary>
        /// Rodrigues' rotation matrix about the unit axis (cx, cy, cz). Unlike the single-axis
        /// helpers, it takes the cosine before the sine. Axis (0,0,1) reduces it to the Z-axis
        /// rotation.
        /// </summary>
        private static XDMatrix<double> RotateAroundArbitraryAxis(double cx, double cy, double cz, double cosFi, double sinFi)
        {
            return new XDMatrix<double>(4)
            {
                new XDVector<double>(4) { cosFi + System.Math.Pow(cx, 2.0) * (1.0 - cosFi), cx * cy * (1.0 - cosFi) - cz * sinFi, cx * cz * (1.0 - cosFi) + cy * sinFi, 0.0},
                new XDVector<double>(4) { cy * cx *  (1.0 - cosFi) + cz * sinFi, cosFi + System.Math.Pow(cy, 2.0) * (1.0 - cosFi), cy * cz * (1.0 - cosFi) - cx * sinFi, 0.0},
                new XDVector<double>(4) { cz * cx *  (1.0 - cosFi) - cy * sinFi, cz * cy * (1.0 - cosFi) + cx * sinFi, cosFi + System.Math.Pow(cz, 2.0)*(1.0 - cosFi), 0.0},
                new XDVector<double>(4) { 0.0, 0.0, 0.0, 1.0 }
            }; 
        }

        /// <summary>
        /// fi.Value is read as degrees. For 90, the sine is 1 and the cosine is about 6e-17, not
        /// exactly 0.
        /// </summary>
        public static XDMatrix<double> RotateAroundXAxis(OzRotation fi)
        {
            return RotateAroundXAxis(System.Math.Sin(1*(System.Math.PI/180.0) * fi.Value), System.Math.Cos(1*(System.Math.PI/180.0) * fi.Value)); 
        }

        public static XDMatrix<double> RotateAroundYAxis(OzRotation fi)
        {
            return RotateAroundYAxis(System.Math.Sin(1*(System.Math.PI/180.0) * fi.Value), System.Math.Cos(1*(System.Math.PI/180.0) * fi.Value)); 
        }

        public static XDMatrix<double> RotateAroundZAxis(OzRotation fi)
        {
            return RotateAroundZAxis(System.Math.Sin(1*(System.Math.PI/180.0) * fi.Value), System.Math.Cos(1*(System.Math.PI/180.0) * fi.Value)); 
        }

        /// <summary>
        /// The axis runs from p0 toward p1, and its direction is normalized so the Rodrigues matrix
        /// stays a rotation. Equal points give a zero direction.
        /// </summary>
        public static XDMatrix<double> RotateAroundArbitraryAxis(XDPoint p0, XDPoint p1, OzRotation fi)
        {
            XDPoint d = p1 - p0;
            d = d.GetNormal();
            // Shifts p0 to the origin, rotates, then shifts back, so points on the axis stay
            // fixed. Cosine is passed before sine to match the helper's parameter order.
            return MoveBy(p0) * RotateAroundArbitraryAxis(d.X, d.Y, d.Z, System.Math.Cos(1*(System.Math.PI/180.0) * fi.Value), System.Math.Sin(1*(System.Math.PI/180.0) * fi.Value)) * MoveBy(-1.0 * p0); 
        }

        /// <summary>
        /// Rotates about the line through A and B. Positive angles turn counter-clockwise when
        /// viewed from B looking back toward A.
        /// </summary>
        public static XDMatrix<double> RotateAboutArbitraryAxis(XDLine l, OzRotation fi)
        {
            return RotateAroundArbitraryAxis(l.A, l.B, fi); 
        }
    }
}
