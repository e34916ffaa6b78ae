using System.Runtime.Serialization;

namespace Ozeki
{
	///<summary>
    ///A Speech to text connection
    ///<para>This is a Speech to Text connection. You can use this for voice recognition.</para>
    ///</summary>
    [OzA_NiceTypeName("Speech to Text")]
    [OzA_Icon("Speech_to_Text.svg")]
    [OzA_FormHeader(DescriptionLabel="Please specify a name for and configure your Speech to Text connection.")]
    [OzA_Description("This is a Speech to Text connection. You can use this for voice recognition.")]
    [DataContract(Name="OzSpeechToText",Namespace="Ozeki")]
	public class OzSpeechToText: OzC_Audio 
	{
        ///<summary>
        ///Creates a Speech to Text connection
        ///</summary>	
		public OzSpeechToText()
		{			
		}
	}    
}
