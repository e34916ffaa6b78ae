using Ozeki.Common;
using Ozeki.Libs.WinForms.Forms.TypeSelector;

namespace Ozeki
{
    /// <summary>
    /// Class <c>OzGPC_TypeSelector_C_AutoReply</c> is used by the GUI to select a <see cref="OzC_AutoReply"/> connection.
    /// </summary>
    [OzA_NiceTypeName("Autoreply")]
    [OzA_FormHeader(DescriptionLabel = "Please select the autoreply connection you wish to install.")]
    public class OzGPC_TypeSelector_C_AutoReply : OzTypeSelector_Auto<OzC_AutoReplyBase>
    {
    }
}
