using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using LLama;
using LLama.Common;
using LLama.Native;

namespace Ozeki
{
    [OzA_NiceTypeName("GGUF Model", ShortName = "GGUF")]
    [OzA_Icon("OzIcon_social_media/014-compass.svg")]
    [OzA_Description(@"The GGUF model is a local AI model that offer chat capability. It is in the GGUF format. It can be used to take input and convert it into an output using the selected neural network. GGUF models can be downloaded from <a href='https://huggingface.co'>huggingface.co</a>")]
    [DataContract(Name = "OzAIModel_GGUF", Namespace = "Ozeki")]
    public partial class OzAIModel_GGUF : OzAIModel, IOzAITemperature
    {

    }
}
