/*
 * Blocks an update that changes the phone number property of an extension already present in
 * OzConnectionManager. Other item types and other properties always pass.
 */
using System.Reflection;

namespace Ozeki.PBX
{
    public class OzConstraint_LockExtensionNumber : OzConstraint<OzC>
    {
        public override bool Update(OzC item, PropertyInfo info, object propValue)
        {
            if (item is not IOzPbxExtensionWithNumber) return true;
            if (info.Name != "ExtensionPhoneNumber") return true;
            var ext = item as IOzPbxExtensionWithNumber;
            if (string.IsNullOrEmpty(ext.ExtensionID)) return true;
            // For example, with ExtensionID "1000" and a new value "1001", the update is rejected
            // if item.ID is found; resubmitting "1000" passes.
            if (ext.ExtensionID != propValue.ToString() && extensionInstalled(item.ID)) return false;
            return true;
        }

        private bool extensionInstalled(string num)
        {
            if (OzConnectionManager.Instance[num] == null) return false;
            else return true;
        }

        public override string ToString()
        {
            return "Modifying extension phone number is not allowed.";
        }
    }
}
