using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki;

// Transfer the audio that flows in the established call to the AI speech to text engine.

public class OzVoIPPhoneAudioReceiver : GenericAudioReceiver
{
    public MediaConnector MediaConnector;
    public List<byte> RecordedBytes;
    public List<byte[]> Segments;
    public OzPhoneCall4ContentDelivery Call;

    public int currentBlankClips;
    public int totalNonBlankClips;
    public int nonIdleTime;

    /// <summary>
    /// Clears the call's script so that a call without a downloaded script carries an empty string,
    /// which later checks treat as "no script".
    /// </summary>
    public OzVoIPPhoneAudioReceiver(OzPhoneCall4ContentDelivery call, AudioFormat format) : base(format)
    {
        Call = call;
        Call.Script = string.Empty;
        RecordedBytes = new List<byte>();
        Segments = new List<byte[]>();
    }
}
