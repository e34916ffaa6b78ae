/*
 * Event arguments holding two XDMatrix<double> references, TransformationMatrix and
 * TransformationMatrixEredo, stored exactly as passed to the constructor.
 */
using System;

namespace Ozeki;

public class OzTarnsformationArgs : EventArgs
{
  public XDMatrix<double> TransformationMatrix;
  public XDMatrix<double> TransformationMatrixEredo;

  public OzTarnsformationArgs(XDMatrix<double> transformatinMatrix, XDMatrix<double> transformatinMatrixEredo)
  {
    this.TransformationMatrix = transformatinMatrix;
    this.TransformationMatrixEredo = transformatinMatrixEredo;
  }
}
