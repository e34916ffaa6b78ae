/*
 * Registers the diffusion model type with the AI model type selector. It also defines four
 * model-file combo boxes, and each one marks an option as preferred when the file name matches its
 * regex.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class Loader_AI_Diffusion : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // Adds OzAIModel_Diffusion to the registered OzAIModel types.
            OzTypeSelector_Reg<OzAIModel>.RegisterType(typeof(OzAIModel_Diffusion));
        }

        public override void CreateFeatures(object context)
        {
           
        }

        public override void CreateApps(object context)
        {
            
        }
    }

    public class OzGPC_ComboAIModels_AE:OzGPC_ComboAIModels
    {
        public override bool isPreferredOption(string optionName)
        {
            // The pattern is case sensitive, and its dots match any character, so both
            // ae.safetensors and ae_safetensors match.
            if (Regex.Match(optionName,".*ae.safe.*").Success)
            {
                return true;
            }
            
            return false;
        }
    }

    public class OzGPC_ComboAIModels_Clip : OzGPC_ComboAIModels
    {
        public override bool isPreferredOption(string optionName)
        {
            // The match is case sensitive: clip_l.safetensors matches, while CLIP_L.safetensors
            // does not.
            if (Regex.Match(optionName, ".*clip_l.*").Success)
            {
                return true;
            }

            return false;
        }
    }

    public class OzGPC_ComboAIModels_Flux : OzGPC_ComboAIModels
    {
        public override bool isPreferredOption(string optionName)
        {
            // Lower-case "flux" anywhere in the name is enough, as in flux1-dev-Q3_K.gguf.
            if (Regex.Match(optionName, ".*flux.*").Success)
            {
                return true;
            }

            return false;
        }
    }

    public class OzGPC_ComboAIModels_T5xxl : OzGPC_ComboAIModels
    {
        public override bool isPreferredOption(string optionName)
        {
            // Only this pattern ignores case, so t5xxl_fp16.safetensors matches as well as T5XXL
            // names.
            if (Regex.Match(optionName, ".*T5XXL.*",RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            return false;
        }
    }
}
