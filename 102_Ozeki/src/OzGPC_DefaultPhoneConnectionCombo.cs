/*
 * Combo box that lists the connection manager's VoIP telephone connections and preselects the
 * default phone connection ID stored in the communication settings.
 */
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_DefaultPhoneConnectionCombo : OzGPC_ComboBoxByType
    {
        public OzGPC_DefaultPhoneConnectionCombo() : base("DefaultPhone", OzConnectionManager.Instance, typeof(OzC_TelephoneVoIP))
        {
            OzConf_Communication configuration = OzConfigManager.Instance.Select<OzConf_Communication>(OzConf_Communication.ConfigName);
            this.SetSelected(configuration.DefaultPhoneConnection_ID);
        }
    }
}
