/*
 * Playback source choices for a VoIP call; None makes the call hang up without playback.
 */
namespace Ozeki
{
	public enum OzPlaybackSource
	{
		[OzA_NiceTypeName("None")]
		None,
		[OzA_NiceTypeName("Text to speech")]
		TextToSpeech,
		[OzA_NiceTypeName("Audio stream")]
		AudioStream
	}
}
