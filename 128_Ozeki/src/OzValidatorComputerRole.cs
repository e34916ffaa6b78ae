/*
 * Validator that rejects giving a computer a cluster node role already held by a different
 * computer.
 */
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.ManagerAPI;
using Ozeki.Common;

namespace Ozeki
{
    public class OzValidatorComputerRole: OzValidator_Ip
    {
        public override string ShortDescription
        {
            get { return "Duplicated role."; }
        }

        public OzValidatorComputerRole()
            : base()
        {
        }

        protected override bool Validation(
            OzHttpRequestParams request,
            object sender,
            object param,
            out string errorMessage)
        {
            // Passes when the lookup finds no computer with the role, or when the one holding it
            // is the item being edited, matched by ID. Example: computer 3 is Master and computer
            // 5 is set to Master, so validation fails with an empty message; editing computer 3
            // itself passes.
            if (param is OzClusterNodeRole)
            {
                OzClusterNodeRole value = (OzClusterNodeRole)param;
                var clusterIP = OzClusterComputerManager.Instance
                    .Select()
                    .Where(x => x.CurrentRole == value)
                    .First();
                if (clusterIP is null)
                {
                    errorMessage = "";
                    return true;
                }
                errorMessage = "";
                return ((OzManagedItem)Object).ID == clusterIP.ID;
            }
            else
            {
                errorMessage = "This is not a cluster node role";
                return false;
            }
        }
    }
}
