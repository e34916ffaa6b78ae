using Ozeki.Media;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The media graph (046) carries 16-bit PCM to a party that takes G.711 mu-law and on to one that
/// takes PCM again: the connection handlers pick the codec factory's (063) encoder and decoder on
/// the way, so the second party hears the first one's audio.
/// </summary>
public class MediaCodecTests
{
    class PcmSource : AudioSender
    {
        public readonly AudioFormat Format = new AudioFormat(8000, 1, 16, 20);
        public override AudioFormat GetAudioFormat() => Format;
        public void Send(byte[] pcm) => SendMediaData(new AudioData(Format, pcm));
    }

    class MuLawParty : AudioHandler
    {
        static readonly AudioFormat MuLaw = new AudioFormat(AudioType.PCMU);
        public readonly List<AudioData> Heard = new();
        public MuLawParty() : base(new List<AudioFormat> { MuLaw }) { }
        public override AudioFormat GetAudioFormat() => MuLaw;
        public override void OnDataReceived(object sender, AudioData data)
        {
            Heard.Add(data);
            SendData(data);
        }
    }

    class PcmSink : AudioReceiver
    {
        public readonly List<AudioData> Heard = new();
        public PcmSink() => SetReceiveFormats(new AudioFormat(8000, 1, 16, 20));
        protected override void OnDataReceived(object sender, AudioData data) => Heard.Add(data);
    }

    [Fact]
    public void PcmReachesAMuLawPartyEncodedAndComesBackDecoded()
    {
        var source = new PcmSource();
        var party = new MuLawParty();
        var sink = new PcmSink();
        using var connector = new MediaConnector();
        Assert.True(connector.Connect(source, party));
        Assert.True(connector.Connect(party, sink));

        // One 20 ms packet of a 440 Hz tone.
        var samples = Enumerable.Range(0, 160).Select(i => (short)(12000 * Math.Sin(2 * Math.PI * 440 * i / 8000))).ToArray();
        var pcm = new byte[samples.Length * 2];
        Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
        source.Send(pcm);

        var encoded = Assert.Single(party.Heard);
        Assert.Equal(AudioType.PCMU, encoded.Format.AudioCodecType);
        Assert.Equal(160, encoded.Data.Length);

        var decoded = Assert.Single(sink.Heard);
        Assert.Equal(AudioType.PCM, decoded.Format.AudioCodecType);
        var back = new short[decoded.Data.Length / 2];
        Buffer.BlockCopy(decoded.Data, 0, back, 0, decoded.Data.Length);
        Assert.Equal(samples.Length, back.Length);
        // mu-law keeps about 3 % of a sample's size (and a few steps near silence).
        for (int i = 0; i < samples.Length; i++)
            Assert.InRange(back[i] - samples[i], -(Math.Abs(samples[i]) / 30 + 16), Math.Abs(samples[i]) / 30 + 16);
    }

    [Fact]
    public void APacketBufferGivesFramesInTheOrderTheBytesCame()
    {
        using var buffer = MediaBuffer.Create(MediaBufferType.PacketQueue, 4);
        buffer.Put(new byte[] { 1, 2 });
        buffer.Put(new byte[] { 3, 4, 5, 6 });
        buffer.Put(new byte[] { 7, 8 });
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer.Get());
        Assert.Equal(new byte[] { 5, 6, 7, 8 }, buffer.Get());
    }

    [Fact]
    public void AVadFilterPassesATonePacketOnAndReportsVoice()
    {
        var source = new PcmSource();
        var vad = new VADFilter();
        var sink = new PcmSink();
        using var connector = new MediaConnector();
        Assert.True(connector.Connect(source, vad));
        Assert.True(connector.Connect(vad, sink));
        int voiced = 0;
        vad.VoiceDetected += (s, e) => voiced++;

        // One 20 ms packet of a 440 Hz tone, well above the detector's speech level.
        source.Send(Enumerable.Range(0, 160).SelectMany(i => BitConverter.GetBytes((short)(12000 * Math.Sin(2 * Math.PI * 440 * i / 8000)))).ToArray());

        Assert.Equal(1, voiced);
        Assert.Single(sink.Heard);
    }
}
