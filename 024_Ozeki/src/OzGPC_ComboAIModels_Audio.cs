/*
 * Prefers model options whose name contains 'turbo', any single character, then 'bin'.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzGPC_ComboAIModels_Audio : OzGPC_ComboAIModels
    {
        public override bool isPreferredOption(string optionName)
        {
            return Regex.Match(optionName, @".*turbo.bin.*").Success;
        }
    }
}
