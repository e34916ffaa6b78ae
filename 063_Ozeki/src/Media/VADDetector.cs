/*
 * Wraps a native voice activity detector that classifies one 160-byte block at a time. DetectVoice
 * splits a 320-byte input into two such blocks and reports Speech if either block contains speech.
 * The native instance is created in the constructor and released once through Dispose or the
 * finalizer.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Wraps a native VAD detector.
    /// </summary>
    public class VADDetector : IVADDetector, IDisposable
    {
        private IntPtr instance;
        private int disposed;
        
        /// <summary>
        /// Creates a VAD detector with default settings.
        /// </summary>
        public VADDetector()
        {
            // A failed creation throws, so a constructed detector always holds a native instance.
            int success = NativeAPI.CreateVADDetector(out instance);
            if (success != 0)
            {
                throw new MediaException(20002, "VADDetector creation failed.");
            }
        }

        ~VADDetector()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Only the first call to Dispose or the finalizer gets past this check, so the native
            // release runs once.
            if (System.Threading.Interlocked.Exchange(ref disposed, 1) != 0) return;

            NativeAPI.ReleaseVADDetector(instance);
        }

        public int ActivationLevel { get; set; }

        /// <summary>
        /// Reads bytes 0 to 159 and 160 to 319; input shorter than 320 bytes makes Array.Copy
        /// throw, and bytes past 320 are ignored.
        /// </summary>
        public VADStatus DetectVoice(byte[] data)
        {
            byte[] packetData = new byte[160];
            byte[] packetData2 = new byte[160];

            Array.Copy(data, 0, packetData, 0, 160);
            Array.Copy(data, 160, packetData2, 0, 160);

            VADStatus value = Detect(packetData);
            VADStatus value2 = Detect(packetData2);
            
            // Either half is enough. Example: Noise followed by Speech gives Speech.
            if (value == VADStatus.Speech || value2 == VADStatus.Speech) { return VADStatus.Speech; }
            return VADStatus.Noise;
        }

        public VADStatus Detect(byte[] pcmData)
        {
            // Checked on every call because the native instance is gone after Dispose.
            if (disposed == 1) throw new MediaException(20003, "VADDetector already disposed.");
            // The native call works on exactly 160 bytes, so any other length is refused before it
            // reaches native code.
            if (pcmData.Length != 160) throw new MediaException(20004, "PCM data length must be equal 160.");
            
            VADStatus output;
            int success = NativeAPI.DetectVoice(instance, pcmData, out output);
            if (success != 0)
            {
                throw new MediaException(20005, "Unexpected error occurred.");
            }

            return output;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
