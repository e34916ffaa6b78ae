using Ozeki.DB.Config;
using Ozeki.Gui.GPC;
using Ozeki.Gui.GPC.ServerDaemon;

namespace Ozeki
{
    /// <summary>
    /// Select OzSrv_Email type which implements the general IOzServer interface.
    /// </summary>
    [OzA_NiceTypeName("E-mail service")]
    [OzA_FormHeader(DescriptionLabel = "Please select the e-mail services you wish to install.")]
    public class OzGPC_TypeSelector_SrvEmail : OzTypeSelector_Reg<OzSrv_Email>
    {

    }
}
