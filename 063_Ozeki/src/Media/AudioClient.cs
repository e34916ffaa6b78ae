using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    /// <summary>
    /// This class used for managing the audio data stream allocated for a client and
    /// an endpoint buffer. Clients obtain interface pointers to this object by calling
    /// the <see cref="MMDevice"/> managed wrapper class of the COM IMMDevice::Activate method with the
    /// parameter iid set to REFIID IID_IAudioClient</summary>
    public class AudioClient : IDisposable
    {
        #region Fields
        /// <summary>
        /// This caches the mix format. Initialize clears it, and the first read of MixFormat after
        /// initialization fills it.
        /// </summary>
        private WaveFormat mixFormat;
        #endregion

        #region Properties
        /// <summary>
        /// Most members check this first. Before Initialize they return 0 or null, or do nothing,
        /// instead of calling into COM.
        /// </summary>
        protected bool Initialized { get; set; }

        protected IAudioClient _audioClientInterface { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// This constructor just take a Marshalled IAudioClient interface pointer.
        /// </summary>
        /// <param name="audioClient">Marshalled IAudioClient interface pointer.</param>
        internal AudioClient(IAudioClient audioClient)
        {
            // The wrapper takes over this COM reference, and Dispose releases it with
            // ReleaseComObject.
            _audioClientInterface = audioClient;
        }
        #endregion

        #region IAudioClient wrappers

        /// <summary>
        /// Gets the maximum capacity of the endpoint buffer. </summary>
        /// <remarks>
        /// The method retrieves the maximum capacity of the endpoint buffer in
        /// frames. You can use this value when determining the size of the buffer for
        /// the <see cref="Initialize"/>.
        /// 
        /// The client must call <see cref="Initialize"/> before it uses this method to obtain
        /// the buffer size. Otherwise, the method fails. After the client has
        /// successfully called <see cref="Initialize"/>, it can repeatedly call this method to
        /// procreate the current size of the buffer.
        /// </remarks>
        public int BufferSize
        {
            get
            {
                // This returns 0 before Initialize instead of letting the COM call fail.
                if (!Initialized)
                {
                    return 0;
                }

                uint bufferSize;
                Marshal.ThrowExceptionForHR(_audioClientInterface.GetBufferSize(out bufferSize));

                // The value is in frames, not bytes. For example, 480 frames of 16-bit stereo
                // (BlockAlign 4) are 1920 bytes.
                return (int)bufferSize;
            }
        }

        /// <summary>
        /// Get the number of padding frames in the current endpoint buffer.
        /// This method returns the padding size of the endpoint buffer. The padding size
        /// is the portion of the endpoint buffer that contains data that will be played on the audio device.
        /// </summary>
        /// <returns>The number of frames of padding in the endpoint buffer.</returns>
        /// <remarks>
        /// The client should call this method to get the size of the padding portion in the buffer
        /// before calling <see cref="IAudioRenderClient.GetBuffer"/> in order to determine how many frames of data
        /// should be copied into the buffer. The size of the filled portion of the endpoint buffer
        /// is the difference between the total length of the endpoint buffer and the valuereturned.
        /// This method call is only valid for rendering.
        /// When this method is called to get padding size, it informat to the endpoint buffer the amount
        /// of space the client is going to write to, so the client must fill that space then call <see cref="IAudioRenderClient.ReleaseBuffer"/>
        /// immediately after.
        /// </remarks>
        public int CurrentPadding
        {
            get
            {
                if (!Initialized)
                {
                    // This returns 0 before Initialize.
                    return 0;
                }

                int value;
                Marshal.ThrowExceptionForHR(_audioClientInterface.GetCurrentPadding(out value));
                // This counts frames queued but not yet played, so the writable space is
                // BufferSize minus this value. For example, a 960-frame buffer with 400 padding
                // leaves 560 frames.
                return value;
            }
        }

        /// <summary>
        /// Gets the default device period for a stream in the shared mode. </summary>
        /// <remarks>
        /// The method gets the default device period for a stream in the shared mode. It is important to
        /// note that the device period is the minimum latency possible <para/>
        /// The client should call <see cref="IAudioClient.GetDevicePeriod"/> before calling the <see cref="Initialize"/> method.
        /// </remarks>
        public long DefaultDevicePeriod
        {
            get
            {
                long defaultDevicePeriod, minimumDevicePeriod;
                // This is not gated on Initialized, so it can be read before Initialize. The value
                // is in 100-nanosecond units, for example 100000 is 10 ms.
                Marshal.ThrowExceptionForHR(_audioClientInterface.GetDevicePeriod(out defaultDevicePeriod,
                                                                                 out minimumDevicePeriod));

                return defaultDevicePeriod;
            }
        }

        /// <summary>
        /// Gets the device period for a stream in a exclusive mode. </summary>
        /// <remarks>
        /// The method returns the minimum device period that the audio device can support,
        /// the client must call <see cref="IAudioClient.GetDevicePeriod"/> before it call the <see cref="Initialize"/> method.
        /// </remarks>
        public long MinimumDevicePeriod
        {
            get
            {
                long defaultDevicePeriod, minimumDevicePeriod;
                // This makes the same call as DefaultDevicePeriod and returns the other output,
                // also in 100-nanosecond units.
                Marshal.ThrowExceptionForHR(_audioClientInterface.GetDevicePeriod(out defaultDevicePeriod,
                                                                                 out minimumDevicePeriod));

                return minimumDevicePeriod;
            }
        }

        /// <summary>
        /// Returns the mix format for the audio capture/render buffer. </summary>
        /// <remarks>
        /// The method returns the current format being used by the audio engine (that is, the client
        /// must input data in this format)
        ///  This method will succeed before the client calls <see cref="Initialize"/>. If this
        /// method succeed after the client has already called <see cref="Initialize"/> it returns the closest matching
        /// format for the stream.
        /// </remarks>
        public WaveFormat MixFormat
        {
            get
            {
                if (_audioClientInterface == null)
                {
                    // This returns null once the instance has been disposed.
                    return null;
                }

                if (mixFormat == null)
                {
                    try
                    {
                        IntPtr waveFormatPointer;
                        // The pointer is allocated by COM. It is copied into a managed WaveFormat
                        // and freed at once, so nothing keeps referring to it.
                        Marshal.ThrowExceptionForHR(_audioClientInterface.GetMixFormat(out waveFormatPointer));
                        WaveFormat waveFormat = WaveFormat.MarshalFromPtr(waveFormatPointer);
                        Marshal.FreeCoTaskMem(waveFormatPointer);
                        mixFormat = waveFormat;
                        return waveFormat;
                    }
                    catch (COMException)
                    {
                    }
                }

                // After a COM failure the cache stays null, so null is returned and the next read
                // tries again.
                return mixFormat;
            }
        }

        /// <summary>
        /// Gets the maximum latency for the current stream. </summary>
        /// <returns>latency time, measure as 100 nano-second units</returns>
        /// <remarks>
        /// The latency corresponds to a route through the audio engine and audio device
        /// endpoint device  processing stages under the worst-case scenario of a data
        /// discontinuity.
        /// 
        /// Should be called after <see cref="Initialize"/> because the value returned is a <see cref="LatencyTime"/> value.
        /// </remarks>
        public long StreamLatency
        {
            get
            {
                if (!Initialized)
                {
                    return 0;
                }

                // Unlike the other getters, this returns the raw value with no HRESULT check, in
                // 100-nanosecond units.
                return _audioClientInterface.GetStreamLatency();
            }
        }
        #endregion

        #region IAudioClient wrapper methods

        /// <summary>
        /// Initializes the IAudioClient object for this audio stream.</summary>
        /// <param name="shareMode">Specifies the relationship between the client applications and
        /// the device.</param>
        /// <param name="streamFlags">Detailed audio stream rendering</param>
        /// <param name="bufferDuration">Indicate the user's requested latency during the
        /// call to the <see cref="Initialize"/> method,
        ///  given in 100-nanosecond units (64-bit value)</param>
        /// <param name="periodicity">Specifies the device period.
        /// If <c>shareMode</c> is set to <see cref="AudioClientShareMode.Exclusive"/>and AUDCLNT_STREAMFLAGS_EVENTCALLBACK is set, the
        /// <paramref name="periodicity"/> parameter indicates the periodicity of the capture.
        /// If this value is 0, WASAPI selects's default device period
        /// for <c>periodicity</c>. If <c>shareMode</c> is set
        /// to <see cref=" AudioClientShareMode.Exclusive"/>
        /// and AUDCLNT_STREAMFLAGS_EVENTCALLBACK is not set, <c>periodicity</c> must equal bufferDuration. In both cases, bufferDuration must be a positive value
        /// If <c>shareMode</c> is set
        /// to <c>SHAREMODE_SHARED</c>, <c>periodicity</c> must be 0.</param>
        /// <param name="waveFormat">Specifies the desired stream foramat</param>
        /// <param name="audioSessionGuid">Used to identify the session that will comprise the stream.
        /// If <see cref="Guid.Empty"/> a new default session is created for the stream</param>
        /// <remarks>
        /// <para>
        /// The method initializes the audio stream by activating the buffer and the hardware, create
        /// a session for our stream, and allows the client to specify the stream mode,
        /// the stream format, and other characteristics of thestream.  For more information, see
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/dd370879%28v=vs.85%29.aspx#winmm_latency"/>
        /// </para>
        /// Calling this method again on an already initialized instance has no effect.
        /// </remarks>
        /// <seealso cref="WasapiCapture.Initialize"/>
        /// <seealso cref="WasapiOut.Init"/>
        public virtual void Initialize(AudioClientShareMode shareMode, AudioClientStreamFlags streamFlags,
                                       long bufferDuration, long periodicity, WaveFormat waveFormat, Guid audioSessionGuid)
        {

            // A second call does nothing, even with different arguments.
            if (Initialized)
            {
                return;
            }


            // Initialized is set only after success. If this throws, the instance stays
            // uninitialized and a later call can try again.
            Marshal.ThrowExceptionForHR(
                _audioClientInterface.Initialize(shareMode, streamFlags, bufferDuration, periodicity, waveFormat,
                                                ref audioSessionGuid));

            // The cache is cleared so MixFormat is fetched again for the initialized stream.
            mixFormat = null;
            Initialized = true;
        }

        /// <summary>
        /// Indicates whether the format is supported for exclusive mode.</summary>
        /// <param name="shareMode">Specifies the sharing mode for the open stream.</param>
        /// <param name="desiredFormat">The <see cref="WaveFormat"/> structure to test.</param>
        /// <remarks>
        /// The method checks whether a given format is supported for the audio endpoint device.
        /// The method will determine whether the caller's requested format is supported
        /// for the endpoint device.
        /// </remarks>
        /// <returns></returns>
        public bool IsFormatSupported(AudioClientShareMode shareMode, WaveFormat desiredFormat)
        {
            WaveFormatExtensible closestMatchFormat;
            return IsFormatSupported(shareMode, desiredFormat, out closestMatchFormat);
        }

        internal bool IsFormatSupported(AudioClientShareMode shareMode, WaveFormat desiredFormat,
                                           out WaveFormatExtensible closestMatchFormat)
        {
            // In shared mode, S_FALSE means the format is not supported as given and a closest
            // match is offered in closestMatchFormat.
            int hresult = _audioClientInterface.IsFormatSupported(shareMode, desiredFormat, out closestMatchFormat);

            AudioClientReturnCodes code = WasapiHelper.GetResult(hresult);

            // S_OK gives true. S_FALSE and the unsupported-format code both give false, and any
            // other failure throws.
            if (code == 0)
            {
                return true;
            }

            if (code == AudioClientReturnCodes.S_FALSE)
            {
                return false;
            }

            if (code == AudioClientReturnCodes.UNSUPPORTED_FORMAT)
            {
                return false;
            }

            Marshal.ThrowExceptionForHR(hresult);

            // This is reached only for non-negative codes not handled above, because
            // ThrowExceptionForHR does not throw for those.
            return false;
        }

        public void Reset()
        {
            // Before Initialize the call is dropped without any error.
            if (!Initialized)
            {
                return;
            }
            try
            {
                _audioClientInterface.Reset();
            }
            catch (COMException)
            {
                // this method should only be called when the client is stopped,
                // otherwise it throw AUDCLNT_E_NOT_STOPPED
            }
        }

        public void SetEventHandle(IntPtr eventWaitHandle)
        {
            // A handle set before Initialize is dropped silently, so this has to come after
            // Initialize. The engine signals the handle only for streams initialized with the
            // event-callback flag.
            if (!Initialized)
            {
                return;
            }
            try
            {
                _audioClientInterface.SetEventHandle(eventWaitHandle);
            }
            catch (COMException)
            {
                //exception ignored
            }
        }

        /// <summary>
        /// Starts a stream.
        /// </summary>
        public void Start()
        {
            if (!Initialized)
            {
                return;
            }

            try
            {
                // COM failures are swallowed, so callers get no sign that the stream did not
                // start.
                _audioClientInterface.Start();
            }
            catch (COMException)
            {
                //exception ignored
            }
        }

        /// <summary>
        /// Stops a stream.
        /// </summary>
        public void Stop()
        {
            if (!Initialized)
            {
                return;
            }

            try
            {
                // COM failures are swallowed, so callers get no sign that the stream did not stop.
                _audioClientInterface.Stop();
            }
            catch (COMException)
            {
                //exception ignored
            }
        }
        #endregion

        #region IDispose

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="AudioClient"/> is reclaimed by garbage collection.
        /// </summary>
        ~AudioClient()
        {
            // The finalizer releases the COM reference if Dispose was never called.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        /// <remarks>
        /// Don't forget to call this method when you are done using
        /// <see cref="AudioClient"/>. Because this class has unmanaged resources add
        /// a reclaim by the garbage collector.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the AudioClient.
        /// </summary>
        /// <param name="disposing">True if Dispose was called manually, otherwise false.</param>
        public virtual void Dispose(bool disposing)
        {
            // A repeated call finds the interface null and only clears Initialized. Every member
            // that checks Initialized then becomes a no-op.
            if (_audioClientInterface != null)
            {
                Marshal.ReleaseComObject(_audioClientInterface);
                _audioClientInterface = null;
                Initialized = false;
            }
            else
            {
                Initialized = false;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
