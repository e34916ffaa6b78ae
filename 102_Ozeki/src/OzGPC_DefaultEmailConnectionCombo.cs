/*
 * Combo box that lists the connection manager's email client connections and preselects the
 * default email connection ID stored in the communication settings.
 */
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_DefaultEmailConnectionCombo : OzGPC_ComboBoxByType
    {
        public OzGPC_DefaultEmailConnectionCombo() : base("DefaultEmail", OzConnectionManager.Instance, typeof(OzC_EmailClient))
        {
            OzConf_Communication configuration = OzConfigManager.Instance.Select<OzConf_Communication>(OzConf_Communication.ConfigName);
            this.SetSelected(configuration.DefaultEmailConnection_ID);
        }
    }
}
