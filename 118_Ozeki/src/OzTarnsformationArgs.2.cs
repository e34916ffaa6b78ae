/*
 * Event data carrying two matrices of doubles, stored as passed to the constructor; both are
 * public fields and can be replaced afterward.
 */
using System;

namespace Ozeki
{
    public class OzTarnsformationArgs : EventArgs
    {
        public XDMatrix<double> TransformationMatrix;
        public XDMatrix<double> TransformationMatrixEredo;
        public OzTarnsformationArgs(XDMatrix<double> transformatinMatrix, XDMatrix<double> transformatinMatrixEredo)
        {
            TransformationMatrix = transformatinMatrix;
            TransformationMatrixEredo = transformatinMatrixEredo;
        }
    }
}
