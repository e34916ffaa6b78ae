/*
 * Handles ID: answers with an untagged ID list giving the product title and the email service
 * version formatted to three components, then a tagged OK.
 */
using System.Text;

namespace Ozeki
{
    class OzImapCommand_ID : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            var pos = OzFeatureExtensions.GetVersion(typeof(OzSrv_Email));
            var posString = pos.ToString(3);

            var sb = new StringBuilder();
            sb.Append("* ID (\"name\" \"" + Ozeki.Labeling.ProductTitle + "\" \"version\" \"" + posString + "\")\r\n");
            sb.Append(Tag + " OK ID completed.\r\n");
            return sb.ToString();
        }
    }
}
