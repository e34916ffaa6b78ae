/*
 * Validator for a computer's IP field: the value must pass the base IP check and must not already
 * belong to another cluster computer.
 */
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.ManagerAPI;

namespace Ozeki
{
    public class OzValidator_ComputerIP: OzValidator_Ip
    {
        private string _longDescription;

        public override string LongDescription
        {
            get { return _longDescription; }
        }

        public override string ShortDescription
        {
            get { return "Bad IP!"; }
        }

        public OzValidator_ComputerIP()
            : base()
        {
        }

        protected override bool Validation(
            OzHttpRequestParams request,
            object sender,
            object param,
            out string errorMessage)
        {
            string value = param.ToString();
            if (value == "localhost")
            {
                value = "127.0.0.1";
            }
            
            if (!base.Validation(request, sender, param, out errorMessage))
            {
                // The message is also stored in _longDescription, which LongDescription returns,
                // so the detail stays available after validation.
                errorMessage = _longDescription = "Please give a valid IP address like: \"192.168.0.1\"!";
                return false;
            }

            var clusterIP = OzClusterComputerManager.Instance
                .Select()
                .Where(x => x.IPAddress == value)
                .First();
            if (clusterIP is null)
            {
                return true;
            }
            bool isMatchingByID = ((OzManagedItem)Object).ID == clusterIP.ID;
            if (!isMatchingByID)
            {
                errorMessage = _longDescription = "Cannot define two computer with same ip address.";
                return false;
            }
            return isMatchingByID;
        }
    }
}
