/*
 * Wraps a native acoustic echo canceller: the constructor creates the native instance and copies
 * its default settings into fields, and each property setter pushes one setting to the native
 * side. Filter cuts the local and remote signals into 160-byte chunks, passes each pair to the
 * native canceller and gathers the results into one output buffer. The native instance is released
 * once, either by Dispose or by the finalizer.
 */
using System;
using Ozeki.Common;
using System.Threading;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    public class IPPEchoFilter : IEchoFilter
    {
        /// <summary>
        /// Handle to the native canceller, set once by the constructor and passed to every native
        /// call.
        /// </summary>
        private readonly IntPtr _instance;
        /// <summary>
        /// 0 while live and 1 once disposed; it is an int so Interlocked.Exchange can flip it
        /// atomically.
        /// </summary>
        private int _disposed;
        /// <summary>
        /// Set by each CancelEcho call to point at that chunk's output, which is copied out right
        /// away.
        /// </summary>
        private IntPtr _outputPtr;
        private IppAecAlgorithmType _algorithm;
        private IppAecAdaptationMode _adaptation;
        private IppAecNoiseReductionLevel _noiseReductionLevel;
        private IppAecNoiseReductionSmoothing _nrSmoothing;
        private bool _comfortNoiseGen;
        private bool _nonLinearProcessor;
        private bool _toneDisabler;
        private bool _antiHowling;
        private int _echoTail;

        public IppAecAlgorithmType Algorithm
        {
            get { return _algorithm; }
            set
            {
                // All setters follow one pattern: skip the native call if nothing changes, and
                // update the cached field only when the native call returns 0. A failed call is
                // silently ignored, so the getter still reports the last setting that succeeded.
                if (value == _algorithm) return;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.AlgorithmType, (int)value);
                if (success != 0) return;
                _algorithm = value;
            }
        }

        public IppAecAdaptationMode AdaptationMode
        {
            get { return _adaptation; }
            set
            {
                if (value == _adaptation) return;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.AdaptationMode, (int)value);
                if (success != 0) return;
                _adaptation = value;
            }
        }

        public IppAecNoiseReductionLevel NoiseReductionLevel
        {
            get
            {
                return _noiseReductionLevel;
            }
            set
            {
                if (value == _noiseReductionLevel) return;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.NoiseReduction, (int)value);
                if (success != 0) return;
                _noiseReductionLevel = value;
            }
        }

        public IppAecNoiseReductionSmoothing NoiseReductionSmoothing
        {
            get { return _nrSmoothing; }
            set
            {
                if(value == _nrSmoothing) return;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.NrSmooth, (int)value);
                if(success != 0) return;
                _nrSmoothing = value;
            }
        }

        public bool ComfortNoiseGenerator
        {
            get { return _comfortNoiseGen; }
            set
            {
                if(value == _comfortNoiseGen) return;
                // The native parameter takes an int, so boolean switches are sent as 1 or 0.
                int cng = value ? 1 : 0;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.ComfortNoiseGen, cng);
                if(success != 0) return;
                _comfortNoiseGen = value;
            }
        }

        public bool AntiHowling
        {
            get { return _antiHowling; }
            set
            {
                if (value == _antiHowling) return;
                int ah = value ? 1 : 0; 
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.AntiHowling, ah);
                if (success != 0) return;
                _antiHowling = value;
            }
        }

        public bool ToneDisabler
        {
            get { return _toneDisabler; }
            set
            {
                if (value == _toneDisabler) return;
                int td = value ? 1 : 0;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.ToneDisabler, td);
                if (success != 0) return;
                _toneDisabler = value;
            }
        }

        public bool NonLinearProcessor
        {
            get { return _nonLinearProcessor; }
            set
            {
                if (value == _nonLinearProcessor) return;
                int nlp = value ? 1 : 0;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.NLP, nlp);
                if (success != 0) return;
                _nonLinearProcessor = value;
            }
        }
        
        public int EchoTail
        {
            get { return _echoTail; }
            set
            {
                if (value == _echoTail) return;
                int success = NativeAPI.SetIPPAECParam(_instance, NativeAECParams.EchoTail, value);
                if (success != 0) return;
                _echoTail = value;
            }
        }
        
        /// <summary>
        /// Throws MediaException if the native instance cannot be created, so a constructed object
        /// always holds a handle.
        /// </summary>
        public IPPEchoFilter()
        {
            int success = NativeAPI.CreateIPPAEC(out _instance);
            if (success != 0)
            {
                throw new MediaException(20006, "AcousticEchoCanceller creation failed.");
            }
            
            // Read out default settings.
            USC_EC_Info info;
            // Loads the native defaults into the fields, so the getters start out matching the
            // native state and the equality checks in the setters compare against real values.
            NativeAPI.GetIPPAECInfo(_instance, out info);
            _algorithm = (IppAecAlgorithmType)info.parameters.algType;
            _adaptation = (IppAecAdaptationMode)info.parameters.modes.adapt;
            _echoTail = info.parameters.echotail;
            _nonLinearProcessor = info.parameters.modes.nlp != 0;
            _antiHowling = info.parameters.modes.ah != 0;
            _toneDisabler = info.parameters.modes.td != 0;
            _comfortNoiseGen = info.parameters.modes.cng != 0;
            _noiseReductionLevel = (IppAecNoiseReductionLevel) info.parameters.modes.nr;
            _nrSmoothing = (IppAecNoiseReductionSmoothing)info.parameters.modes.nr_smooth;
        }

        /// <summary>
        /// Processes only whole 160-byte chunks. Example: a 330-byte local frame gives 2 chunks
        /// (bytes 0 to 319), and the last 10 output bytes stay zero. A remote frame shorter than
        /// the chunks being read makes Array.Copy throw.
        /// </summary>
        public byte[] Filter(byte[] localFrame, byte[] remoteFrame)
        {
            if (_disposed == 1) throw new MediaException(20007, "AEC is disposed.");

            if (remoteFrame == null)
            {
                // With no remote signal, an all-zero buffer of the same length is used, so the
                // canceller sees silence as the far end.
                remoteFrame = new byte[localFrame.Length];
            }

            int _frameSize = 160;
            int framenum = localFrame.Length / _frameSize;
            byte[] filteredFrame = new byte[localFrame.Length];
            for (int a = 0; a < framenum; ++a)
            {
                int start = a * _frameSize;
                byte[] localSoubdFrame = new byte[_frameSize];
                Array.Copy(localFrame, start, localSoubdFrame, 0, _frameSize);
                byte[] remoteSoubdFrame = new byte[_frameSize];
                Array.Copy(remoteFrame, start, remoteSoubdFrame, 0, _frameSize);

                // Each chunk is copied into its own 160-byte array because the native call takes
                // whole chunk buffers.
                int success = NativeAPI.CancelEcho(_instance, localSoubdFrame, remoteSoubdFrame, out _outputPtr);
                if (success != 0)
                {
                    throw new MediaException(20008, "Unexpected error occurred");
                }
                // Writes the native output at the same offset the chunk was read from, so the
                // output lines up with the input.
                Marshal.Copy(_outputPtr, filteredFrame, start, _frameSize);
            }
            return filteredFrame;
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            // The atomic swap lets only the first caller, whether Dispose or the finalizer,
            // release the handle.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

            NativeExceptions.Try(() =>
            {
                int success = NativeAPI.ReleaseIPPAEC(_instance);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            // The handle is already released, so the finalizer is not needed after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        ~IPPEchoFilter()
        {
            Dispose(false);
        }
        #endregion
    }
}
