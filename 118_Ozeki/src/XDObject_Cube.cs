/*
 * Builds a cube-shaped XDObject from eight named corners, A to D around one face and E to H over
 * them in the same order. Each of its six square sides becomes triangle faces indexed into Points.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class XDObject_Cube : XDObject
    {
        XDPoint A, 
                B, 
                C, 
                D, 
                E, 
                F, 
                G, 
                H;

        /// <summary>
        /// A to D go around the z = 0 square starting at the origin, and E to H lie directly above
        /// them at z = 1.
        /// </summary>
        public static XDObject_Cube UnitCube
        {
            get { return new XDObject_Cube(XDPoint.Origo, XDPoint.X1, XDPoint._(1, 1, 0), XDPoint.Y1, XDPoint.Z1, XDPoint._(1, 0, 1), XDPoint._(1, 1, 1), XDPoint._(0, 1, 1)); }
        }

        /// <summary>
        /// Needs only A and its three neighbours B, D and E. C, F and H come from mirroring A over
        /// the lines B–D, B–E and E–D, and G from mirroring E over F–H.
        /// </summary>
        public XDObject_Cube(XDPoint a, XDPoint b, XDPoint d, XDPoint e)
        {//A,B,D,E
            A = a;
            B = b;
            C = a.Mirror(XDLine._(b, d));
            D = d;
            E = e;
            F = a.Mirror(XDLine._(b, e));
            H = a.Mirror(XDLine._(e, d));
            G = e.Mirror(XDLine._(F, H));
            init();
        }

        
        public XDObject_Cube(XDPoint a, XDPoint b, XDPoint c, XDPoint d, XDPoint e, XDPoint f, XDPoint g, XDPoint h)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            F = f;
            G = g;
            H = h;
            init();
        }

        /// <summary>
        /// The vertices go into Points before the sides are split, so each triangle is indexed
        /// against a list that already holds all eight corners.
        /// </summary>
        private void init()
        {

            AddPoints(Vertices);

            foreach (var item in Sides)
            {
                foreach (var t in item.ToTriangles())
                {
                    var indexedFace = new XDTriangleFaceIndexed(t, Points);
                    Faces.Add(indexedFace);
                }

            }
        }
        public List<XDSquare> Sides {
            get {
                return new List<XDSquare>()
                {
                    Oldal_Lent,
                    Oldal_Elol,
                    Oldal_Jobb,
                    Oldal_Hatul,
                    Oldal_Bal,
                    Oldal_Fent


                };
            }
            }
        public List<XDPoint> Vertices
        {
            get
            {
                return new List<XDPoint>()
                {
                    this.A,
                    this.B,
                    this.C,
                    this.D,
                    this.E,
                    this.F,
                    this.G,
                    this.H 
                };
            }
        }
        public XDSquare Oldal_Lent { get { return new XDSquare(A, D, C, B); } }
        public XDSquare Oldal_Fent { get { return new XDSquare(E, F, G, H); } }
        public XDSquare Oldal_Elol { get { return new XDSquare(A, B, F, E); } }
        public XDSquare Oldal_Hatul { get { return new XDSquare(D, H, G, C); } }
        public XDSquare Oldal_Bal { get { return new XDSquare(A,E,H,D); } }
       
        public XDSquare Oldal_Jobb { get { return new XDSquare(B,C,G,F); } }
    }
}
