/*
 * Refuses to add an extension whose ExtensionID equals that of any extension already held by
 * OzConnectionManager.
 */
using System.Linq;

namespace Ozeki.PBX
{
    public class OzConstraint_RejectDuplicateExtensionNumbers : OzConstraint<OzC>
    {
        public override bool Add(OzC item)
        {
            if (item is not IOzPbxExtensionWithNumber) return true;
            var ext = item as IOzPbxExtensionWithNumber;
            // The comparison is exact string equality, so "1000" and "01000" count as different
            // numbers.
            var res = OzConnectionManager.Instance.FirstOrDefault(x => x is IOzPbxExtensionWithNumber && (x as IOzPbxExtensionWithNumber).ExtensionID == ext.ExtensionID);
            if (res == null) return true;
            else return false;
        }

        public override string ToString()
        {
            return "There is already an extension with this phone number.";
        }
    }
}
