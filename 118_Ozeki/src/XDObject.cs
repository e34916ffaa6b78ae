/*
 * Holds a 3D mesh object: a point list, triangle faces that refer to points by index, and child
 * shapes, with attributes that control JSON and data-contract output. Moving, rotating, mirroring
 * and relocating each build a 4×4 homogeneous matrix and hand it to ApplyTransformation. That
 * method rewrites every point of the object and of each child shape in place. Center and sizes
 * come from the axis-aligned bounding box of Points alone. Cloning copies points, faces and shapes
 * element by element, so a copy can be transformed without touching the source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Ozeki
{
    public class XDObject : XDBase, ICloneable
    {
        /// <summary>
        /// Excluded from JSON; Init sets it to the runtime type name, so a subclass instance starts
        /// with its own class name.
        /// </summary>
        [JsonIgnore]
        public String Name;

        [System.Runtime.Serialization.DataMember]
        public List<XDPoint> Points { get; private set; }
        [System.Runtime.Serialization.DataMember]
        public List<XDTriangleFaceIndexed> Faces { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public List<XDBase> Shapes { get; private set; }
        [JsonIgnore]
        public override OzColor Color { get => base.Color; set => base.Color = value; }
        /// <summary>
        /// Color itself is kept out of JSON; this read-only member carries it into serialized
        /// output as the integer CyneTraStrings.ToInt returns.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int color { get => CyneTraStrings.ToInt(Color); }

        /// <summary>
        /// Set to the 4×4 identity by the copy constructor; nothing shown here changes it
        /// afterwards.
        /// </summary>
        [JsonIgnore]
        public XDMatrix<double> Transformations { get; private set; }

        public event EventHandler<ShapeArgs> OnModified;

        /// <summary>
        /// Adopts a new list of the given points when Points is null, otherwise appends them; the
        /// point objects are shared with the caller's collection, so later transformations move
        /// them there too.
        /// </summary>
        public void AddPoints(ICollection<XDPoint> points)
        {
            if (this.Points == null) { this.Points = points.ToList(); }
            else this.Points.AddRange(points);
            
        }
        public void AddPoint(XDPoint p)
        {
            Points.Add(p);
        }
        
        /// <summary>
        /// Returns the index of p, appending it first when no equal point is in the list; if
        /// duplicates already exist, the first match's index is returned. Contains and IndexOf each
        /// scan the list linearly.
        /// </summary>
        public int AddOrFindPoint(XDPoint p)
        {
            if (!Points.Contains(p)) {
                Points.Add(p);
            }
            return Points.IndexOf(p);
        }
        public void AddFace(XDPoint A, XDPoint B, XDPoint C) {
            var newFace = new XDTriangleFaceIndexed(A, B, C, this.Points);
            this.Faces.Add(newFace);
        }
        public void AddFaces(XDTriangleFace face) { AddFaces( new List<XDTriangleFace>() { face } ) ; }
        /// <summary>
        /// Converts coordinate faces into indexed faces against Points, so corners that compare
        /// equal end up as a single entry shared by several faces.
        /// </summary>
        public void AddFaces(List<XDTriangleFace> faces) {
            foreach (var face in faces) {
                // BinarySearch finds a corner quickly in Points sorted by XDPoint's comparer (as the
                // STL parser adds them); a corner it misses is looked up in any order, or appended,
                // so the indices always refer to valid points.
                int A = this.Points.BinarySearch(face.A);
                if (A < 0) A = AddOrFindPoint(face.A);
                int B = this.Points.BinarySearch(face.B);
                if (B < 0) B = AddOrFindPoint(face.B);
                int C = this.Points.BinarySearch(face.C);
                if (C < 0) C = AddOrFindPoint(face.C);
                // The face's normal N is carried over as given, not recomputed from the corners.
                var newFace = new XDTriangleFaceIndexed(A, B, C, face.N);
                this.Faces.Add(newFace);
            }
        }
        /// <summary>
        /// Listeners are notified only after the list is updated, so handlers already see the new
        /// shape(s) in Shapes.
        /// </summary>
        public void AddShape(XDBase shape) {

            Shapes.Add(shape);
            CallOnModified(new ShapeArgs(shape));
        }

        public void AddShapes(IEnumerable<XDBase> shapes)
        {

            Shapes.AddRange(shapes);
            CallOnModified(new ShapeArgs(shapes));

        }
        /// <summary>
        /// Removes every shape the predicate accepts, e.g. s =&gt; s is XDObject_Cube; unlike the
        /// add methods, no OnModified event is raised.
        /// </summary>
        public void RemoveAllShape(Predicate<XDBase> shape)
        {

            Shapes.RemoveAll(shape);  

        }

        public void CallOnModified(ShapeArgs args) { OnModified.Raise(this, args); }




        /// <summary>
        /// Lists each point on its own line, then, for every face, its three corners followed by
        /// its normal.
        /// </summary>
        public override string ToString() {
            string text = "Point list of neighbours:" + Environment.NewLine;
            text = Points.Aggregate(text, (current, p) => current + p + Environment.NewLine);
            text += Environment.NewLine;
            return Faces.Aggregate(text, (current, f) => current + "Vertex:" + Environment.NewLine + f.A + Environment.NewLine + f.B + Environment.NewLine + f.C + Environment.NewLine + "Normal:" + Environment.NewLine + f.N + Environment.NewLine);

        }
        /// <summary>
        /// Used by every constructor except the copy constructor, which fills the same members
        /// itself.
        /// </summary>
        private void Init()
        {
            Name = this.GetType().Name;
            Color = OzColor.Azure;
            Points = new List<XDPoint>();
            Faces = new List<XDTriangleFaceIndexed>();
            Shapes = new List<XDBase>();
        }

        public XDObject()
        {
            Init();
        }

        /// <summary>
        /// Builds a new object on each read, holding only XDPoint.Origo.
        /// </summary>
        public static XDObject XDObject_SinglePoint
        {
            get
            {
                XDObject a = new XDObject();
                a.AddPoint(XDPoint.Origo);
                return a;


            }
        }

        public XDObject(String name)
        {
            Init();
            this.Name = name;
        }

        public XDObject(OzColor col) 
        {
            Init();
            this.Color = col;
        }

        /// <summary>
        /// Each face, point and shape is cloned in list order, so indices stored in the cloned
        /// faces still line up with the cloned Points. Subscribers to OnModified are not carried
        /// over to the copy.
        /// </summary>
        public XDObject(XDObject xdobject)
        {
            this.Name = xdobject.Name;
            this.Color = xdobject.Color;
            
            this.Transformations = XDMatrix<double>.getIdentityMatrix(4);
            this.Faces = new List<XDTriangleFaceIndexed>(xdobject.Faces.Count);
            this.Points = new List<XDPoint>(xdobject.Points.Count);
            this.Shapes = new List<XDBase>(xdobject.Shapes.Count);
            foreach (var face in xdobject.Faces)
            {

                this.Faces.Add((XDTriangleFaceIndexed)face.Clone());
            }
            foreach (var point in xdobject.Points)
            {

                this.Points.Add((XDPoint)point.Clone());

            }
            foreach (var shape in xdobject.Shapes)
            {

                this.Shapes.Add((XDBase)shape.Clone());

            }
        }

        /// <summary>
        /// Extent along X; HEIGHT uses Z and DEPTH uses Y. With no points, both min and max are 0,
        /// so the size is 0.
        /// </summary>
        public double WIDTH
        {
            get { return Math.Abs(GetMaxOnAxis(Axs.Name.X) - GetMinOnAxis(Axs.Name.X)); }
            private set { }
        }

        public double HEIGHT
        {
            get { return Math.Abs(GetMaxOnAxis(Axs.Name.Z) - GetMinOnAxis(Axs.Name.Z)); }
            private set { }
        }

        public double DEPTH
        {
            get { return Math.Abs(GetMaxOnAxis(Axs.Name.Y) - GetMinOnAxis(Axs.Name.Y)); }
            private set { }
        }

        /// <summary>
        /// Center of the bounding box, not the mean of the points: x values 0, 1 and 10 give 5, not
        /// 11/3. Each of the six min/max calls rebuilds a coordinate list.
        /// </summary>
        public XDPoint GetCenter()
        {
            if (Points.Count == 0) {
                OzLogger.Log(XDMath.LogSource, LogLevel.Error, "You are trying to get the center of an object with no points! " + GetType().Name);
                return XDPoint.Origo;
            }

            double x = (GetMinOnAxis(Axs.Name.X) + GetMaxOnAxis(Axs.Name.X)) / 2;
            double y = (GetMinOnAxis(Axs.Name.Y) + GetMaxOnAxis(Axs.Name.Y)) / 2;
            double z = (GetMinOnAxis(Axs.Name.Z) + GetMaxOnAxis(Axs.Name.Z)) / 2;
            return new XDPoint(x, y, z);
        }

        /// <summary>
        /// Copies the chosen coordinate of every point; an axis other than X, Y or Z yields an
        /// empty list.
        /// </summary>
        private List<double> GetPointsOnAxis(Axs.Name ax)
        {

            List<double> erteke = new List<double>();

            if (ax == Axs.Name.X)
            {
                foreach (var point in Points)
                {
                    erteke.Add(point.X);
                }

            }
            else if (ax == Axs.Name.Y)
            {
                foreach (var point in Points)
                {
                    erteke.Add(point.Y);
                }
            }
            else if (ax == Axs.Name.Z)
            {
                foreach (var point in Points) 
                { 
                    erteke.Add(point.Z); 
                }
            }
            return erteke;
        }

        /// <summary>
        /// An empty list gives 0 instead of the exception Enumerable.Min throws on an empty
        /// sequence; GetMaxOnAxis does the same.
        /// </summary>
        public double GetMinOnAxis(Axs.Name ax)
        {

            var ertekek = GetPointsOnAxis(ax);

            if (ertekek.Count == 0) return 0;
            return ertekek.Min();
        }

        public double GetMaxOnAxis(Axs.Name ax)
        {

            var ertekek = GetPointsOnAxis(ax);
            if (ertekek.Count == 0) return 0;
            return ertekek.Max();
        }

        public object Clone()
        {
            return new XDObject(this);
        }

        /// <summary>
        /// A typed Clone; the result is a plain XDObject even when called on a subclass such as
        /// XDObject_Cube.
        /// </summary>
        public XDObject Fork()
        {
            return (XDObject)this.Clone();
        }

        /// <summary>
        /// Returns the live list, not a copy, so the caller's changes affect this object.
        /// </summary>
        public List<XDPoint> GetPoints()
        {
            return Points;
        }

        public String ShapeName { get { return "XDObject"; } }

        public XDIndexedShape ConvertToIndexed()
        {

            return null;
        }

        /// <summary>
        /// Translates so the bounding-box center lands on p: center (1,1,1) and p (4,1,1) give a
        /// move by (3,0,0). Returns the applied matrix.
        /// </summary>
        public XDMatrix<double> MoveTo(XDPoint p)
        {
            var T = XDTransform.MoveBy((p- this.GetCenter()));
            
            ApplyTransformation(T);

            return T;
        }

        /// <summary>
        /// A null offset changes nothing and returns null instead of a matrix.
        /// </summary>
        public XDMatrix<double> MoveBy(XDPoint p)
        {
            if (p!=null)
            {
                var T = XDTransform.MoveBy(p);
                ApplyTransformation(T);

                return T;
            }
            return null;  
        }

        /// <summary>
        /// Calls Scale on each of the object's own Points in parallel; child shapes are not scaled,
        /// and no matrix is built or returned.
        /// </summary>
        public void Scale(double scaleFactor)
        {
            Parallel.ForEach(Points, point =>
            {
                point.Scale(scaleFactor);
            });
        }

        /// <summary>
        /// Rotates about the axis through p0 and p1 and returns the matrix it applied.
        /// </summary>
        public XDMatrix<double> Rotate(XDPoint p0, XDPoint p1, OzRotation fi)
        {
            var T = XDTransform.RotateAroundArbitraryAxis(p0, p1, fi);
            ApplyTransformation(T);
            return T;
        }

        public void Rotate(XDLine l, OzRotation fi) { Rotate(l.A, l.B, fi); }

        /// <summary>
        /// Rotates about a line through the object's center, parallel to the chosen axis. The
        /// matrices apply right to left: move the center to the origin, rotate, move back. The
        /// center stays put, and a point 1 unit from it remains 1 unit away.
        /// </summary>
        public void Rotate(Axs.Name axis, OzRotation fi)
        {
            XDMatrix<double> rotationMatrix = null;
            XDPoint helyzet = this.GetCenter();
            XDMatrix<double> DefaultoraMoveBy = XDTransform.MoveBy(new XDPoint(0, 0, 0) - helyzet);
            XDMatrix<double> VissszamoveBy = XDTransform.MoveBy(helyzet);
            switch (axis)
            {
                case Axs.Name.X:
                    rotationMatrix = XDTransform.RotateAroundXAxis(fi);
                    break;
                case Axs.Name.Y:
                    rotationMatrix = XDTransform.RotateAroundYAxis(fi);
                    break;
                case Axs.Name.Z:
                    rotationMatrix = XDTransform.RotateAroundZAxis(fi);
                    break;

            }
            ApplyTransformation(VissszamoveBy*rotationMatrix* DefaultoraMoveBy);
        }

        public void Mirror(XDPoint p0, XDPoint p1, XDPoint p2)
        {
            var T = XDTransform.ReflectionAboutArbitraryPlane(p0, p1, p2);
            ApplyTransformation(T);
        }

        /// <summary>
        /// The axis pair names the plane in either order, so (X,Y) and (Y,X) both select the XY
        /// reflection.
        /// </summary>
        public void Mirror(Axs.Name a, Axs.Name b)
        {
            XDMatrix<double> T = null;
            if ((a == Axs.Name.X && b == Axs.Name.Y) || (a == Axs.Name.Y && b == Axs.Name.X))
            {
                T = XDTransform.ReflectionAboutXYPlane();
            }
            if ((a == Axs.Name.Z && b == Axs.Name.Y) || (a == Axs.Name.Y && b == Axs.Name.Z))
            {

                T = XDTransform.ReflectionAboutYZPlane();

            }
            if ((a == Axs.Name.X && b == Axs.Name.Z) || (a == Axs.Name.Z && b == Axs.Name.X))
            {

                T = XDTransform.ReflectionAboutXZPlane();


            }
            ApplyTransformation(T);
        }

        /// <summary>
        /// Flips X values around the center's X by reflecting in the YZ plane between a move to the
        /// origin and a move back: with center x 2, a point at x 3 goes to x 1. MirrorInY and
        /// MirrorInZ do the same with the XZ and XY planes.
        /// </summary>
        public void MirrorInX()
        {
            XDPoint helyzet = this.GetCenter();
            XDMatrix<double> eredo = XDTransform.MoveBy(helyzet)*XDTransform.ReflectionAboutYZPlane()*XDTransform.MoveBy(new XDPoint(0, 0, 0) - helyzet);
            ApplyTransformation(eredo);
        }

        public void MirrorInY()
        {
            XDPoint helyzet = this.GetCenter();
            XDMatrix<double> eredo = XDTransform.MoveBy(helyzet) * XDTransform.ReflectionAboutXZPlane() * XDTransform.MoveBy(new XDPoint(0, 0, 0) - helyzet);
            ApplyTransformation(eredo);
        }

        public void MirrorInZ()
        {
            XDPoint helyzet = this.GetCenter();
            XDMatrix<double> eredo = XDTransform.MoveBy(helyzet) * XDTransform.ReflectionAboutXYPlane()*XDTransform.MoveBy(new XDPoint(0,0,0)- helyzet);
            ApplyTransformation(eredo);
        }

        

        /// <summary>
        /// Each point becomes a homogeneous vector and is multiplied by the matrix. Its X, Y and Z
        /// are overwritten from the first three results; the fourth component is not used. Points
        /// are updated in place and in parallel. Child shapes' points get the same treatment, one
        /// shape after another.
        /// </summary>
        public void ApplyTransformation(XDMatrix<double> matrix)         
        {
            Parallel.ForEach(Points, point => 
            {
                XDVector<double> a = XDVector<double>.GetHomogenVector(point.XYZ);

                var b = matrix * a;
                point.Set(Axs.Name.X, b[0]);
                point.Set(Axs.Name.Y, b[1]);
                point.Set(Axs.Name.Z, b[2]);
            });

            foreach (var item in Shapes)
            {
                Parallel.ForEach(item.GetPoints(), point =>
                {

                    XDVector<double> a = XDVector<double>.GetHomogenVector(point.XYZ);
                    var b = matrix * a;
                    point.Set(Axs.Name.X, b[0]);
                    point.Set(Axs.Name.Y, b[1]);
                    point.Set(Axs.Name.Z, b[2]);

                }); 
            }

        }

        

        /// <summary>
        /// A null location leaves the object untouched, and one without rotations is a plain MoveBy
        /// of Position. Otherwise the product applies right to left: move the center to the origin,
        /// rotate about Z, then Y, then X, and finally move to the old center plus Position. The
        /// object turns about its own center and is then shifted.
        /// </summary>
        public void UpdateLocation(XDLocation Loc)
        {
            if (Loc.isNull) return;
            
            if (Loc.Rotations.IsNull) 
            {
                MoveBy(Loc.Position); 
                return; 
            }
            var center = GetCenter();
            var defoMoveBy = XDTransform.MoveBy(new XDPoint(0, 0, 0) - center);
            var visszamoveBy = XDTransform.MoveBy(center+Loc.Position);
            
            var Rx = XDTransform.RotateAroundXAxis(Loc.Rotations.RotateAroundX);
            var Ry = XDTransform.RotateAroundYAxis(Loc.Rotations.RotateAroundY);
            var Rz = XDTransform.RotateAroundZAxis(Loc.Rotations.RotateAroundZ);

            var R = visszamoveBy * Rx * Ry * Rz * defoMoveBy;


            ApplyTransformation(R);
        }

    }
}
