/*
 * Declares the GGUF model type that the local chat bot stores and serializes. Its Name override is
 * shown on the form and replaces a null or empty value with a generated string before it reaches
 * the base class.
 */
using Ozeki.Common;
using Ozeki.Ext.AI;
using Ozeki.GGUF.AI;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("GGUF Model", ShortName = "GGUF")]
    [OzA_Icon("OzIcon_social_media/014-compass.svg")]
    [OzA_Description("The GGUF model is a local AI model that offer chat capability. It is in the GGUF format. It can be used to take input and convert it into an output using the selected neural network. GGUF models can be downloaded from <a href='https://huggingface.co'>huggingface.co</a>")]
    [DataContract(Namespace = "Ozeki", Name = "OzAIModel_GGUF_Embedded")]
    public class OzAIModel_GGUF_Embedded : OzAIModel_GGUF
    {
        [DataMember]
        [OzA_Form("Name", Visibility = OzVisibility.Visible)]
        public override string Name { get => base.Name; set {
                // A blank form field or a missing value is swapped for the result of
                // CyneTraStrings.RandomString(), so base.Name is not handed an empty name.
                if (string.IsNullOrEmpty(value))
                {
                    value = CyneTraStrings.RandomString();
                }

                base.Name = value;
            } }

        public const string Icon = "OzIcon_social_media/014-compass.svg";
    }
}
