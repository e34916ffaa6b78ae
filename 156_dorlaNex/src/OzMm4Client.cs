/*
 * Runs an MM4 exchange over raw TCP sockets in one of two roles taken from the socket information.
 * As a receiver it listens, answers SMTP commands with fixed replies, and raises OnMessageReceived
 * with each collected DATA body. As a sender it advances an SMTP dialogue one phase per server
 * reply and reports the outcome through the message's OnError callback. Both roles share
 * BeginReceive, which passes a fresh buffer and the per-connection state to the callback stored in
 * that state. Connect must precede SendAsync.
 */
using CyneTra;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace dorlaNex
{
    internal delegate void SendAsyncCompleted(OzMm4Client sender);

	internal class OzMm4Client : System.IDisposable
	{
		#region Constants

		/// <summary>
		/// Each receive reads at most this many bytes, so a longer reply or DATA body arrives over
		/// several callbacks.
		/// </summary>
		public const int BufferSize = 65535;
		/// <summary>
		/// Milliseconds that SendAsync waits for the dialogue to finish or fail before recording a
		/// timeout message.
		/// </summary>
		public const int SubmitTimeout = 10000;
		#endregion

		#region Fields

		private bool m_disposed; 
		private OzMm4SocketInformation m_info;
		private Socket m_socket;
		#endregion

		#region Properties

		public SendAsyncCompleted SendCompletedAsync { get; set; }
		#endregion

		#region Events

		public event EventHandler<OzMm4MessageReceivedArgs> OnMessageReceived;
		#endregion

		#region Ctors

		public OzMm4Client(OzMm4SocketInformation info)
		{
			m_info = info;

			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Only the receive role binds and listens at construction; the send role waits for
			// Connect.
			if(m_info.Role == ClientRole.Receive)
			{
				StartListen();
			}
		}
		#endregion

		#region Send methods

		public void SendAsync(OzMm4MMSMessage message)
		{
			Task.Factory.StartNew
			(
				() =>
				{
					// The send state starts in the Ehlo phase, so the first text read must be the
					// server greeting.
					OzMm4ClientStateSend state = new OzMm4ClientStateSend(m_socket, message);
					state.BeginReceiveCallback = Sender_ReceiveCallback;
					BeginReceive(state);
					// Signal is set by the Done phase or by a failed reply check in ProcessData.
					// If neither happens within SubmitTimeout, a timeout message is recorded.
					// OnError receives the result in every case.
					if(!state.Signal.WaitOne(SubmitTimeout))
					{
						state.Result.ErrorMessage = "The server not response.";
					}
					if(message.OnError != null)
					{
						message.OnError(state.Result);
					}
				}
			)
			.ContinueWith
			(
				(x) =>
				{
					// Runs once the task ends, whether or not it faulted.
					if(SendCompletedAsync != null)
					{
						SendCompletedAsync(this);
					}
				}
			);
		}

		private void BeginReceive(OzMm4ClientStateBase client)
		{
			try
			{
				byte[] data = new byte[BufferSize];
				// The buffer travels with the state so the callback can read the bytes that
				// EndReceive filled.
				object[] arr = { client, data };
				client.Socket.BeginReceive(data, 0, data.Length, SocketFlags.None, client.BeginReceiveCallback, arr);
			}
			catch(System.Exception ex)
			{
                // ObjectDisposedException arises once the socket has been closed, so it is not
                // reported.
                if (!(ex is ObjectDisposedException))
                {
                    Main.Error.Report(4887, "ERROR", ex.Message);
                }
            }
		}

		private void Send(System.Net.Sockets.Socket socket, string message)
		{
			try
			{
				byte[] data = Encoding.UTF8.GetBytes(message);
				socket.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(SendCallback), socket);
			}
			catch(System.Exception ex)
			{
				Main.Error.Report(4886, "ERROR", ex.Message);
			}
		}

		private void SendCallback(IAsyncResult ar)
		{
			try 
            {
                System.Net.Sockets.Socket socket = ar.AsyncState as System.Net.Sockets.Socket;
                socket.EndSend(ar);
            }
            catch(System.Exception ex)
            {
                if (!(ex is ObjectDisposedException))
                {
                    Main.Error.Report(4886, "ERROR", ex.Message);
                }
            }
        }

        private void CloseSocket(Socket socket)
        {
            try
            {
                // Shutdown is attempted only on a connected socket, and its exceptions are
                // swallowed so that Close and Dispose always run.
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch
            {
            }
            finally
            {
                socket.Close();
                socket.Dispose();
            }
        }

        #endregion

        #region Public methods

        public void Close()
        {
            CloseSocket(m_socket);
        }
		#endregion

		#region Private methods

		private void CallOnMessageReceived(string message)
		{
			OzMm4MessageReceivedArgs arg = new OzMm4MessageReceivedArgs(message);
			EventHandler<OzMm4MessageReceivedArgs> evnt = OnMessageReceived;
			if(evnt != null)
			{
				evnt(this, arg);
			}
		}
		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			// Guarded by m_disposed, so a second call does nothing.
			if (!m_disposed)
			{
				Close();
				m_info = null;
				m_socket = null;
				m_disposed = true;
			}
		}
		#endregion

		#region Receiving methods

		private void StartListen()
		{
            try
            {
                m_socket.Bind(new System.Net.IPEndPoint(IPAddress.Any, m_info.Port));
                // Allows a backlog of 50 pending connections.
                m_socket.Listen(50);

                BeginAccept(m_socket);
            }
            catch(Exception ex)
            {
				Main.Error.Report(4888, "ERROR", ex.Message);
            }
		}

		private void BeginAccept(System.Net.Sockets.Socket socket)
		{
            try
            {
                socket.BeginAccept(new AsyncCallback(AcceptCallback), socket);
            }
            catch(Exception ex)
            {
				Main.Error.Report(4888, "ERROR", ex.Message);
            }
		}

		private void AcceptCallback(IAsyncResult ar)
		{
            System.Net.Sockets.Socket listeningSocket = ar.AsyncState as System.Net.Sockets.Socket;

            try
            {
                System.Net.Sockets.Socket clientSocket = listeningSocket.EndAccept(ar);
                OzMm4ClientStateReceive state = new OzMm4ClientStateReceive(clientSocket);
                state.BeginReceiveCallback = Receiver_ReceiveCallback;
                // The greeting goes out before the first read so the remote sender can start with
                // EHLO.
                SendGreeting(clientSocket);
                BeginReceive(state);
            }
            catch(Exception ex)
            {
				Main.Error.Report(4888, "ERROR", ex.Message);
            }

            // Re-armed after every accept attempt, successful or not, so the listener keeps taking
            // connections.
            BeginAccept(listeningSocket);
		}

		private void Receiver_ReceiveCallback(IAsyncResult ar)
		{
			object[] arr = ar.AsyncState as object[];
			OzMm4ClientStateReceive state = arr[0] as OzMm4ClientStateReceive;
			byte[] data = arr[1] as byte[];
			try
			{
				int readed = state.Socket.EndReceive(ar);
				// Zero bytes means the peer closed the connection.
				if(readed == 0)
				{
					CloseSocket(state.Socket);
					return;
				}
				// The next read starts before processing, and it uses a new buffer, so the data
				// passed on is not overwritten.
				BeginReceive(state);
				ProcessData(state, data);
			}
            catch(Exception)
            {
                CloseSocket(state.Socket);
            }
        }

        private void ProcessData(OzMm4ClientStateReceive client, byte[] data)
		{
            // The buffer is always BufferSize long, so everything past the bytes actually read is
            // zero.
            CyneTraStrings.RemoveTrailingZeroes(ref data);
            string message = Encoding.UTF8.GetString(data);
			Process(client, message);
        }
		#endregion

		#region Server methods

		private void Process(OzMm4ClientStateReceive client, string message)
		{
			// While a DATA body is pending, every chunk goes to the buffer instead of being parsed
			// as a command.
			if(CheckDataEnd(client, message))
			{
				return;
			}
			string request = message.Trim();
			// Commands are matched by prefix after trimming, and an unrecognised command gets no
			// reply.
			if(request.StartsWithIgnoreCase("EHLO") || request.StartsWithIgnoreCase("HELO"))
			{
				Send(client.Socket, "250 OK\r\n");
				return;
			}
			if(request.StartsWithIgnoreCase("MAIL"))
			{
				// MAIL starts a new transaction and drops any earlier body text.
				client.WaitingData = false;
				client.Buffer.Clear();
				Send(client.Socket, "250 OK\r\n");
				return;
			}
			if(request.StartsWithIgnoreCase("RCPT"))
			{
				Send(client.Socket, "250 OK\r\n");
				return;
			}
			if(request.StartsWithIgnoreCase("DATA"))
			{
				client.WaitingData = true;
				Send(client.Socket, "354 Start Mail, end with \".\" on a new line...\r\n");
				return;
			}
			if(request.StartsWithIgnoreCase("QUIT"))
			{
				Send(client.Socket, "221 Ozeki NG closing connection\r\n");
				CloseSocket(client.Socket);
				return;
			}
		}

		private bool CheckDataEnd(OzMm4ClientStateReceive client, string message)
		{
			if(client.WaitingData)
			{
				// Completion is detected only when this chunk itself ends with CRLF.CRLF, and that
				// terminator stays in the text passed to OnMessageReceived.
				if(message.EndsWith("\r\n.\r\n"))
				{
					Send(client.Socket, "250 Successfully received\r\n");
					client.WaitingData = false;
					client.Buffer.Append(message);
					CallOnMessageReceived(client.Buffer.ToString());
				}
				else
				{
					client.Buffer.Append(message);
				}
				return true;
			}
			return false;
		}

		private void SendGreeting(Socket socket)
		{
			Send(socket, "220 Ozeki NG MM4 Service Ready\r\n");
		}
		#endregion

		#region Client methods

		public void Connect()
		{
			m_socket.Connect(m_info.Host, m_info.Port);
		}

		private void Sender_ReceiveCallback(IAsyncResult ar)
		{
			object[] arr = ar.AsyncState as object[];
			OzMm4ClientStateSend client = arr[0] as OzMm4ClientStateSend;
			byte[] data = arr[1] as byte[];
			try
			{
				int readed = m_socket.EndReceive(ar);
				if(readed == 0)
				{
					CloseSocket(client.Socket);
					return;
				}
				// Unlike the receive role, processing comes before the next read, so the command
				// for this phase is sent before its reply is awaited.
				ProcessData(client, data);
				BeginReceive(client);
			}
            catch(Exception)
            {
                CloseSocket(client.Socket);
            }
        }

        private void ProcessData(OzMm4ClientStateSend client, byte[] data)
		{
            CyneTraStrings.RemoveTrailingZeroes(ref data);
            string message = Encoding.UTF8.GetString(data);
			try
			{
				Process(client, message);
			}
			catch(Exception ex)
			{
				// A wrong reply code ends the dialogue: the reply text becomes the error and the
				// waiting SendAsync is released.
				client.Result.ErrorMessage = ex.Message;
				client.Signal.Set();
			}
		}

		private void Process(OzMm4ClientStateSend client, string message)
		{
			// Each phase first checks the reply to the previous command and then sends the next
			// one. For example, in Mail the server's 250 to EHLO is checked before MAIL FROM goes
			// out. Done sets Signal on the QUIT reply without checking it.
			switch(client.ActualPhase)
			{
				case SmtpPhase.Ehlo:
					CheckError(message, SmtpStatusCode.ServiceReady);
					Send(client.Socket, "EHLO Ozeki NG SMS Gateway\r\n");
					break;
				case SmtpPhase.Mail:
					CheckError(message, SmtpStatusCode.Ok);
					Send(client.Socket, string.Format("MAIL FROM:<{0}/TYPE=PLMN>{1}", client.Message.From, "\r\n"));
					break;
				case SmtpPhase.Rcpt:
					CheckError(message, SmtpStatusCode.Ok);
					Send(client.Socket, string.Format("RCPT TO:<{0}/TYPE=PLMN>{1}", client.Message.To, "\r\n"));
					break;
				case SmtpPhase.Data:
					CheckError(message, SmtpStatusCode.Ok);
					Send(client.Socket, "DATA\r\n");
					break;
				case SmtpPhase.DataTransfer:
					CheckError(message, SmtpStatusCode.StartMailInput);
					Send(client.Socket, client.Message.FullMessage + "\r\n.\r\n");
					break;
				case SmtpPhase.Quit:
					CheckError(message, SmtpStatusCode.Ok);
					Send(client.Socket, "QUIT\r\n");
					break;
				case SmtpPhase.Done:
					client.Signal.Set();
					break;
			}
			// Also advances after Done, to a value beyond the enum that no case matches.
			client.NextPhase();
		}

		private void CheckError(string message, SmtpStatusCode desiredCode)
		{
			SmtpStatusCode code = TryParseSmtpCode(message);
			if(code != desiredCode)
			{
				// The raw reply becomes the exception message, which ProcessData copies into
				// Result.ErrorMessage.
				throw new System.Exception(message);
			}
		}

		private SmtpStatusCode TryParseSmtpCode(string data)
		{
			try
			{
				// Only the first three characters are read, so "250 OK" gives 250. Unparsable or
				// short text maps to GeneralFailure, which none of the checked codes equals.
				return (SmtpStatusCode)Int32.Parse(data.Substring(0, 3));
			}
			catch
			{
				return SmtpStatusCode.GeneralFailure;
			}
		}
		#endregion
	}
}
