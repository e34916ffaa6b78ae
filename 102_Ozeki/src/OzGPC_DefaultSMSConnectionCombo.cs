/*
 * Combo box that lists the connection manager's SMS client connections and preselects the default
 * SMS connection ID stored in the communication settings.
 */
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_DefaultSMSConnectionCombo : OzGPC_ComboBoxByType
    {
        public OzGPC_DefaultSMSConnectionCombo() : base("DefaultSMS", OzConnectionManager.Instance, typeof(OzC_SMSClient))
        {
            OzConf_Communication configuration = OzConfigManager.Instance.Select<OzConf_Communication>(OzConf_Communication.ConfigName);
            this.SetSelected(configuration.DefaultSMSConnection_ID);
        }
    }
}
