using System.Runtime.Serialization;

namespace Ozeki
{
	///<summary>
    ///A Text to Speech connection
    ///<para>This is a Text to Speech connection. It allows you to read out text.</para>
    ///</summary>
    [OzA_NiceTypeName("Text to Speech")]
    [OzA_Icon("OzText2Speech.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please specify a name for and configure your Text to Speech connection.")]
    [OzA_Description("This is a Text to Speech connection. It allows you to read out text.")]
    [DataContract(Name = "OzTextToSpeech", Namespace = "Ozeki")]
    public class OzC_TextToSpeech : OzC_Audio
	{
        ///<summary>
        ///Constructor
        /// <para>constructing a new Text to Speech object</para>
        ///</summary>
		public OzC_TextToSpeech()
		{
		}
	}	
}
