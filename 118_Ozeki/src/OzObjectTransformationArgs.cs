/*
 * Event arguments that pair a transformed XDObject with the two matrices passed on to the base
 * arguments class.
 */
namespace Ozeki
{
    public class OzObjectTransformationArgs : OzTarnsformationArgs
    {
        public XDObject Obj;
        public OzObjectTransformationArgs(XDObject obj, XDMatrix<double> transzformacio, XDMatrix<double> eredoTranszformacio) : base(transzformacio, eredoTranszformacio) {
           this.Obj = obj;
        }
    }
}
