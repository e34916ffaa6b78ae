/*
 * Describes how wave input and output devices are opened for a device number and a WaveFormat,
 * returning the handle and an MMResult. It also declares connect and disconnect steps and the kind
 * of strategy in use.
 */
using Ozeki.Media.MediaHandlers;
using System;

namespace Ozeki.Media
{
    public interface IWaveCallbackStrategy
    {
        // Properties

        /// <summary>
        /// Returns the WaveCallbackStrategy enum value.
        /// </summary>
        WaveCallbackStrategy Strategy { get; }

        // Methods

        MMResult WaveInOpen(out IntPtr waveInHandle, int deviceNumber, WaveFormat waveFormat);
        MMResult WaveOutOpen(out IntPtr waveOutHandle, int deviceNumber, WaveFormat waveFormat);
        void Connect();
        void Disconnect();
    }
}
