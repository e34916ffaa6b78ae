/*
 * Keeps a managed set of XDObject items; TransformPart only packs an object and both matrices into
 * event arguments and raises OnItemTransformed, applying nothing itself.
 */
using System;

namespace Ozeki
{
    public class XDScene : OzItemManager<XDObject>
    {
        public event EventHandler<OzObjectTransformationArgs> OnItemTransformed;
        public void CallOnTransform(OzObjectTransformationArgs args)
        {
            OnItemTransformed.Raise(this, args);
        }
        public void TransformPart(XDObject obj, XDMatrix<double> TransformationMatrix, XDMatrix<double> TransformationMatrixEredo)
        {
            CallOnTransform(new OzObjectTransformationArgs(obj, TransformationMatrix, TransformationMatrixEredo));
        }
        public XDScene() : base() { }
    }
}
