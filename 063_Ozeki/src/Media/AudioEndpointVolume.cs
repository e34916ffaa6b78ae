using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    /// <summary>
    /// managed wrapper class for the IAudioEndpointVolume COM class </summary>
    /// <remarks>
    /// This class provides methods for managing the volume levels of the audio stream that passes
    /// through an endpoint device.
    /// 
    /// This class allows client applications to control the master volume level and the channel
    /// volume levels of an audio stream. The methods in this group manage the volume level of an audio
    /// stream that enters or leaves the audio engine through an endpoint device.
    /// </remarks>
    internal class AudioEndpointVolume
    {
        private IAudioEndpointVolume _audioEndpointVolume;
        private AudioEndpointVolumeVolumeRange volumeRange;

        internal AudioEndpointVolume(IAudioEndpointVolume audioEndpointVolume)
        {
            _audioEndpointVolume = audioEndpointVolume;
            // The volume range is read once, here, and reused for the life of the object.
            volumeRange = new AudioEndpointVolumeVolumeRange(audioEndpointVolume);
        }

        /// <summary>
        /// Gets or Sets the master volume level of the audio stream that enters or
        /// leaves the audio endpoint device.
        /// </summary>
        /// <exception cref="COMException">
        /// E_INVALIDARG, Invalid parameter.
        /// AUDCLNT_E_DEVICE_INVALIDATED, The audio endpoint device has been unplugged,
        /// or the audio hardware or associated hardware
        /// resources have been reconfigured, disabled, removed, or otherwise made unavailable
        /// for use.
        /// AUDCLNT_E_SERVICE_NOT_RUNNING, The Windows audio service is not running.</exception>
        public float MasterVolumeLevel
        {
            get
            {
                float volumeLevel;
                // The master level is in decibels and is valid only within VolumeRange. A value
                // outside that range fails with E_INVALIDARG, as documented above.
                Marshal.ThrowExceptionForHR(_audioEndpointVolume.GetMasterVolumeLevel(out volumeLevel));
                return volumeLevel;
            }
            set
            {
                // Guid.Empty as the event context means volume-change notifications carry no
                // identifier for this caller.
                Marshal.ThrowExceptionForHR(_audioEndpointVolume.SetMasterVolumeLevel(value, Guid.Empty));
            }
        }

        /// <summary>
        /// Gets or Sets the muting state of the audio stream that enters or leaves
        /// the audio endpoint device.
        /// </summary>
        public bool Mute
        {
            get
            {
                bool isMuted;
                Marshal.ThrowExceptionForHR(_audioEndpointVolume.GetMute(out isMuted));
                return isMuted;
            }
            set
            {
                // Muting leaves the volume level unchanged, so unmuting returns to the same level.
                Marshal.ThrowExceptionForHR(_audioEndpointVolume.SetMute(value, Guid.Empty));
            }
        }

        /// <summary>
        /// Gets the volume range of the audio endpoint device.
        /// </summary>
        public AudioEndpointVolumeVolumeRange VolumeRange
        {
            get { return volumeRange; }
        }
    }
}
