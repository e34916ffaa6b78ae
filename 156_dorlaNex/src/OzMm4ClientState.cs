/*
 * Holds the per-connection state passed through socket callbacks. The base keeps the socket, a
 * text buffer and the receive callback to use. The receive variant adds a flag for an open DATA
 * body. The send variant carries the outgoing message, its result, a completion signal and the
 * current SMTP phase.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace dorlaNex
{
    internal enum ClientRole
    {
        Send,
        Receive
    }

    internal abstract class OzMm4ClientStateBase
    {
        public Socket Socket { get; private set; }
        public StringBuilder Buffer { get; private set; }
        public AsyncCallback BeginReceiveCallback { get; set; }

        public OzMm4ClientStateBase(System.Net.Sockets.Socket socket)
        {
            Socket = socket;
            Buffer = new StringBuilder();
        }
    }

    internal class OzMm4ClientStateReceive : OzMm4ClientStateBase
    {
        public bool WaitingData { get; set; }

        public OzMm4ClientStateReceive(System.Net.Sockets.Socket socket): base(socket)
        {
            WaitingData = false;
        }
    }

    internal class OzMm4ClientStateSend : OzMm4ClientStateBase
    {
        public OzMm4MMSMessage Message { get; private set; }
        public OzMm4SubmitResult Result { get; private set; }
        public ManualResetEvent Signal { get; private set; }
        public SmtpPhase ActualPhase { get; set; }

        public OzMm4ClientStateSend(System.Net.Sockets.Socket socket, OzMm4MMSMessage message): base(socket)
        {
            Message = message;
            Result = new OzMm4SubmitResult(message.Sms);
            // Starts unset; OzMm4Client sets it when the dialogue reaches Done or a reply check
            // fails.
            Signal = new ManualResetEvent(false);
            ActualPhase = SmtpPhase.Ehlo;
        }

        public void NextPhase()
        {
            int phase = (int)ActualPhase;
            // Steps to the next enum value by its number, so the declaration order of SmtpPhase is
            // the order of the dialogue.
            ActualPhase = (SmtpPhase)(++phase);
        }
    }
}
