using System.Text;

namespace Ozeki
{
    /// <summary>Stores the parameters and returns the response of the NAMESPACE IMAP command.</summary>
    class OzImapCommand_Namespace : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            StringBuilder sb = new StringBuilder();
            // Reports a single personal namespace with an empty prefix and "/" as the separator,
            // and no other-users or shared namespaces.
            sb.Append("* NAMESPACE ((\"\" \"/\")) NIL NIL\r\n");
            sb.Append(Tag + " OK Namespace completed.\r\n");
            return sb.ToString();
        }
    }
}
