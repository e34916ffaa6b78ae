/*
 * A protocol layer that sends PDUs one at a time. PerformSendData only queues the PDU and reports
 * RemoteProcessing. A worker thread takes the next command, sends it through sendCommand and keeps
 * it in flight until sendSuccess, sendFailed or the timeout timer ends it. Each of those raises
 * the submit callback, clears the in-flight state and starts the next command.
 * PerformInitLoadedOrCreated creates the queue, locks, timer and thread, so it must run before any
 * send. Connecting or disconnecting clears the queue and fails everything still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using System.Timers;
using System.Threading;

namespace Ozeki {
	public class OzProtocolWithQ : OzP {
		


		public OzProtocolWithQ()
			: base("ProtocolWithQ") {

		}
		public OzProtocolWithQ(OzConf_P conf)
			: base(conf, "ProtocolWithQ (" + conf.Name + ")") {



		}




		protected object SendLock;
		private object QLock;

		/// <summary>
		/// The interval is read once, when the timer is created, so changing this later does not
		/// change the timeout.
		/// </summary>
		public int sendTimeOut = 500;

		


		private List<OzPDU> commandQ;
		protected OzPDU commandUnderSend;

		protected bool sendInProgress;
		protected System.Timers.Timer timeOut;

		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction) {
			base.PerformInitLoadedOrCreated(createAction);
			commandQ = new List<OzPDU>();
			QLock = new object();
			SendLock = new object();

			sendInProgress = false;

			// A System.Timers.Timer raises Elapsed on a thread-pool thread, so the timeout can run
			// at the same time as the worker; sendFailed stops it each time.
			timeOut = new System.Timers.Timer(sendTimeOutInMillisec());
			timeOut.Elapsed += TimeOut_Elapsed;

			timeOut.Stop();

			QThread = new OzThreadModule("QThread");
			QThread.Start(ThreadPriority.Normal);
		}

		public override bool IsSupportedDataTypeFromAbove(object data) =>
			data is OzPDU;


		protected override Ozeki.OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			transferReferenceIDorErrorMessage = "";
			AddToCommandQ(data as OzPDU);
			return OzProcResult.RemoteProcessing;
		}

		OzThreadModule QThread;


		private void commandAvailable()
		{
			QThread.RunJobSync("OzProtocolWithQ/commandAvailabile", commandAvailableInThread);
		}

		private void commandAvailableInThread() {

			
			OzLogger.Log(LogSource, LogLevel.Debug, "Command available.");


			// A quick check without the lock. It is repeated under SendLock, because another
			// thread may start a send in between.
			if (sendInProgress)
				return;

			lock (SendLock) {
				if (sendInProgress)
					return;

				sendInProgress = true;
				// The queue lock is taken while SendLock is held, the same order ClearCommandQ
				// uses.
				commandUnderSend = popNextCommand();

				if (commandUnderSend == null) {
					ReleaseSendLock();
					return;
				}

				OzLogger.Log(LogSource, LogLevel.Debug, "Sending command: " + CyneTraStrings.ToHexString(commandUnderSend.Bytes));

				// The timer starts before the send, so a command that never gets an answer still
				// ends in sendFailed.
				timeOut.Start();

				string transferReferenceIDorErrorMessage;
				OzProcResult outcome = this.sendCommand(commandUnderSend, out transferReferenceIDorErrorMessage);

				// Any other result, such as RemoteProcessing, leaves the command in flight and the
				// timer running until a later success, failure or timeout.
				switch (outcome) {
					case OzProcResult.Success:
						sendSuccess();
						break;
					case OzProcResult.Failed:
						sendFailed(transferReferenceIDorErrorMessage);
						break;
				}
			}
		}

		/// <summary>
		/// Subclasses can replace how a command goes out; the default hands it to the layer below.
		/// </summary>
		protected virtual OzProcResult sendCommand(OzPDU commandUnderSend, out string transferRefOrErrorMsg) {
			return LayerBelow.SendData(commandUnderSend, out transferRefOrErrorMsg);
		}
		
		private void TimeOut_Elapsed(object sender, ElapsedEventArgs e) {
			string s = (commandUnderSend == null) ? "Null" : CyneTraStrings.ToHexString(commandUnderSend.Bytes);
			OzLogger.Log(LogSource, LogLevel.Error, "Command timeout happened (" + sendTimeOutInMillisec() + "ms). Command under sending: " + s);
			sendFailed("Timeout. No response received");
		}

		protected virtual void sendSuccess()
		{
			timeOut.Stop();
			lock (SendLock) {

				if (commandUnderSend != null) {
					// The command's ID is reported as the transfer reference.
					base.CallOnSubmitSuccessful(commandUnderSend, commandUnderSend.ID);
				}
				ReleaseSendLock();
			}

			// The next command is started after SendLock is released, since commandAvailable runs
			// through the worker thread.
			processNextCommand();
		}

		protected virtual void sendFailed(string reason)
		{
			timeOut.Stop();

			lock (SendLock) {
				base.CallOnSubmitFailed(commandUnderSend, reason);
				ReleaseSendLock();
			}
			processNextCommand();
		}

		protected void ReleaseSendLock() {
			sendInProgress = false;
			commandUnderSend = null;
		}

		protected void processNextCommand()
		{
			if (commandQ.Count > 0)
			{
				commandAvailable();
			}
		}

		private OzPDU popNextCommand() {

			lock (commandQ) {
				if (commandQ.Count == 0) {
					return null;
				}
				else {
					OzPDU result = commandQ[0];
					commandQ.RemoveAt(0);
					return result;
				}
			}
		}

		protected int GetCommandCount() {
			return commandQ.Count;
		}

		/// <summary>
		/// Puts the in-flight command at the front, so it is failed first, then the queued ones in
		/// order. The callbacks run after both locks are released.
		/// </summary>
		protected void ClearCommandQ() {

			List<OzPDU> declinedPDUs = null;
			lock (SendLock) {
				lock (commandQ) {
					declinedPDUs = commandQ.ToList();
					commandQ.Clear();
					timeOut.Stop();
					if (commandUnderSend != null) {
						declinedPDUs.Insert(0, commandUnderSend);
					}
					ReleaseSendLock();
				}
			}
			foreach (var item in declinedPDUs) {
				CallOnSubmitFailed(item, "Queue was cleared");
			}
		}

		public virtual void AddToCommandQ(OzPDU command) {

			lock (commandQ) {
				commandQ.Add(command);
			}
			commandAvailable();
		}

		/// <summary>
		/// Compares only against commands still waiting, by byte content. A command already in
		/// flight does not count as a duplicate.
		/// </summary>
		public virtual void AddToCommandQAsSingleton(OzPDU command) {
			lock (commandQ) {
				byte[] cmdBytes = command.Bytes;
				foreach (var item in commandQ) {
					var qb = item.Bytes;

					if (cmdBytes.SequenceEqual(qb))
						return;
				}
				commandQ.Add(command);
			}
			commandAvailable();
		}

		public virtual void AddToCommandQAsUrgent(OzPDU command) {
			lock (commandQ) {
				// Goes to the head of the queue but does not interrupt a command already in
				// flight.
				commandQ.Insert(0, command);
			}
			commandAvailable();
		}

		protected override OzConnectionState PerformConnect() {
			// Queued work from before a reconnect is failed instead of being sent on the new
			// connection.
			ClearCommandQ();
			return base.PerformConnect();
		}

		protected override void PerformDisconnect() {
			timeOut.Stop();
			this.ClearCommandQ();

			base.PerformDisconnect();
		}

		protected virtual int sendTimeOutInMillisec() {
			return sendTimeOut;
		}

		protected override void DisposeWithoutLock() {
			// Stops the worker thread before the base disposal runs.
			QThread.RequestStop();
			base.DisposeWithoutLock();
		}
	}
}
