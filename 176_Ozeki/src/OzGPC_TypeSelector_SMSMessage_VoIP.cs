namespace Ozeki
{
	/// <summary>
	/// Allows the user to choose from a drop down list the voice message type to be applied
	/// to the SMS connection that is currently beeing created or updated.
	/// </summary>
    public class OzGPC_TypeSelector_SMSMessage_VoIP : OzTypeSelectorWithIcon
	{
		/// <summary>
		/// The child types are registered before the base call, so the three voice types come
		/// before anything the base adds.
		/// </summary>
		protected override void RegisterChildTypes()
		{
			RegisterChildEntityType(typeof(OzSMSMessage_VoIP_TextToSpeech));
			RegisterChildEntityType(typeof(OzSMSMessage_VoIP_PreRecordedVoice_MP3));
			RegisterChildEntityType(typeof(OzSMSMessage_VoIP_PreRecordedVoice_WAV));
			base.RegisterChildTypes();
		}
	}
}
