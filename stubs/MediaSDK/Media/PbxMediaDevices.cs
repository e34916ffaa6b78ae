// Stand-in for the absent media SDK: the codec list of the codec manager, the sound card speaker
// (a device: a server has none here, so there is no default one) and the SDK's clamp helper.
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    public abstract partial class SelectableCodecManagerWrapper
    {
        /// <summary>The codecs the manager can make, each with its payload type, name and clock rate.</summary>
        public List<CodecInfo> GetCodecs()
        {
            return _factories.OrderBy(f => f.Key).Select(f =>
            {
                var description = f.Value.CreateDescription();
                var info = new CodecInfo(f.Key, description.EncodingName, description.ClockRate,
                    f.Value.GetMediaType() == MediaType.Video ? CodecMediaType.Video : CodecMediaType.Audio);
                info.Enabled = _enabled.Contains(f.Key);
                return info;
            }).ToList();
        }
    }

    /// <summary>A sound card's output. No sound card is used here: there is no default speaker.</summary>
    public abstract class Speaker : AudioReceiver
    {
        public static Speaker GetDefaultDevice()
        {
            return null;
        }

        /// <summary>The sound cards' outputs: none here.</summary>
        public static List<AudioDeviceInfo> GetDevices()
        {
            return new List<AudioDeviceInfo>();
        }

        public static Speaker GetDevice(AudioDeviceInfo info)
        {
            return null;
        }

        public AudioDeviceInfo DeviceInfo { get; protected set; }

        public abstract void Start();
    }

    public static class MediaManaged
    {
        /// <summary>Starts a device for the owner.</summary>
        public static void StartManaged(Speaker device, object owner)
        {
            device.Start();
        }
    }
}

namespace Ozeki.Common
{
    public static class MathHelper
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }
    }
}
