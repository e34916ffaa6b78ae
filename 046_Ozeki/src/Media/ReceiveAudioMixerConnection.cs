/*
 * Mixes several audio senders into one receiver. It owns one mixer and a private MediaConnector,
 * links the mixer to the receiver and each sender to the mixer, and counts the linked senders so
 * its owner knows when to dispose it. Disposing the connector undoes both kinds of link before the
 * mixer itself is disposed.
 */
using System;
using System.Threading;

namespace Ozeki.Media
{
    internal class ReceiveAudioMixerConnection : IDisposable
    {
        private readonly IAudioReceiver _audioReceiver;
        private readonly AudioMixerMediaHandler _audioMixer;
        private readonly MediaConnector _mediaConnector;
        private int _counter;
        private int _disposed;

        public ReceiveAudioMixerConnection(IAudioReceiver receiver, WaveFormat format)
        {
            _audioReceiver = receiver;
            _audioMixer = new AudioMixerMediaHandler(format, receiver.ConverterType);
            _mediaConnector = new MediaConnector();
        }

        public bool Connect(IAudioSender sender)
        {
            // Linking the mixer to the receiver is repeated on every call; a repeat is ignored
            // both by the connector's record and by the handler's receiver set.
            _mediaConnector.Connect(_audioMixer, _audioReceiver);
            var isConnected = _mediaConnector.Connect(sender, _audioMixer);
            if (!isConnected)
            {
                return false;
            }

            Interlocked.Increment(ref _counter);
            return true;
        }

        public int Disconnect(IAudioSender sender)
        {
            var isConnected = _mediaConnector.Disconnect(sender, _audioMixer);
            // The count drops only when a link was actually removed; the owner disposes this
            // object when the returned count reaches zero.
            if (isConnected)
            {
                Interlocked.Decrement(ref _counter);
            }

            return _counter;
        }

        public bool IsConnected(IAudioSender sender)
        {
            return _mediaConnector.IsConnected(sender, _audioMixer);
        }

        ~ReceiveAudioMixerConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            // Exceptions from either disposal are swallowed, so a failure in the connector still
            // lets the call return.
            try
            {
                _mediaConnector.Dispose();
                _audioMixer.Dispose();
            }
            catch (Exception)
            {
                // Don't care about exceptions while disposing
            }
        }
    }
}
