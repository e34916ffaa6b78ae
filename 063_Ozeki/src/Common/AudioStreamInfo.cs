/*
 * Plain audio stream description: channel count, sample rate and bits per sample.
 */
namespace Ozeki.Common
{
    public struct AudioStreamInfo
	{
		public int Channels;
		public int SampleRate;
		public int BitsPerSample;
    }
}
