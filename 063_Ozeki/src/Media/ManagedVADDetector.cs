/*
 * Detects voice without native code: PCM is fed into a SampleAggregator, whose LevelCalculated
 * event sets a flag when the reported level is above 0.01. DetectVoice adds the data and then
 * reports Speech or Noise from that flag, so the answer reflects the most recent level the
 * aggregator reported. Disposal unhooks the event and closes the aggregator once.
 */
using System;

namespace Ozeki.Media
{
    public class ManagedVADDetector : IVADDetector
    {
        private  SampleAggregator _sampleAggregator;
        private bool detected = false;
        private int disposed;

        public ManagedVADDetector()
        {

            _sampleAggregator = new SampleAggregator(800);
            _sampleAggregator.LevelCalculated += sampleAggregator_LevelCalculated;


        }

        private void sampleAggregator_LevelCalculated(object sender, Ozeki.Common.GenericEventArgs<float> e)
        {
            // The comparison is strict, so a level of exactly 0.01 counts as noise.
            if (e.Item > 0.01f) this.detected = true;
            else this.detected = false;

        }
        /// <summary>
        /// Implements <see cref="Ozeki.Media.IVADDetector"/>
        /// </summary>
        public Ozeki.Common.VADStatus DetectVoice(byte[] pcmData)
        {
           // The flag is read after Add, so any level event raised during Add is already counted.
           _sampleAggregator.Add(pcmData);
           if (detected)
               return Ozeki.Common.VADStatus.Speech;
           else
               return Ozeki.Common.VADStatus.Noise;
        }

        /// <summary>
        /// Destroys <see cref="Ozeki.Media.ManagedVADDetector"/> objekt.
        /// </summary>
        ~ManagedVADDetector()
        {
            this.Dispose(false);
        }
        
        private void Dispose(bool disposing)
        {
            // The atomic swap keeps the unhook and Close from running twice when Dispose and the
            // finalizer both run.
            if (System.Threading.Interlocked.Exchange(ref this.disposed, 1) != 0) return;

            _sampleAggregator.LevelCalculated -= new EventHandler<Ozeki.Common.GenericEventArgs<float>>(sampleAggregator_LevelCalculated);
            _sampleAggregator.Close();
        }
        /// <summary>
        /// Implements <see cref="Ozeki.Media.IVADDetector"/>
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

   }
}
