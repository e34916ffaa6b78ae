/*
 * Common core of both SSL endpoints: an inner network stream carrying raw record bytes, an
 * SslStream layered on it once Authenticate has run, and events that relay hex text between peers.
 */
using System;
using System.Text;
using System.Net.Security;

namespace Ozeki
{
    public abstract class SslBase
    {
        public event EventHandler<IOEventArgs> OnSend;
        public event EventHandler<IOEventArgs> OnReceive;
        public event EventHandler<IOEventArgs> DataReceived;
        public event EventHandler<IOEventArgs> DataWrite;
        public OzNetworkStream Stream;
        public SslStream SslStream;
        public void OnDataReceived(object obj, IOEventArgs args)
        {
            DataReceived.Raise(this, args);
        }
        public void Receive(IOEventArgs args)
        {
            OnReceive.Raise(this, args);
        }

        public void Send(IOEventArgs args)
        {
            OnSend.Raise(this, args);
        }

        /// <summary>
        /// Feeds bytes straight into the inner stream, where the SslStream reads them as incoming
        /// records.
        /// </summary>
        public void Receive(OzPDU data)
        {
            Stream.Receive(data.Bytes);
        }

        /// <summary>
        /// Performs one read of at most 2048 bytes and decodes it as UTF-8, so longer messages need
        /// further calls and a zero-byte read gives an empty string.
        /// </summary>
        public string ReadMessage()
        {
            byte[] buffer = new byte[2048];
            StringBuilder messageData = new StringBuilder();
            int bytes = -1;
            bytes = SslStream.Read(buffer, 0, buffer.Length);
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
            decoder.GetChars(buffer, 0, bytes, chars, 0);
            messageData.Append(chars);
            return messageData.ToString();
        }
        public abstract void Authenticate();
    }
}
