/*
 * Defines what a connection plug-in can ask of its host: registering menu items and routing
 * address prefixes, handing in received messages, delivery reports and submit outcomes, driving
 * polling and reconnection, and reading host settings and the logger. IConnectionEvents.DoInit
 * receives an instance, which OzConnectionEventsImpl stores in SmsServer before calling OnInit,
 * and its default OnGetNiceName reads NiceName from it.
 */
using System;     // DateTime   
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra;

namespace ozConnectionAPI {

    // interface provided for access to main environment features
    public interface IConnection {
        void RegisterMenuItem(string menuItemName, bool mainMenu, bool quickMenu);
        void UnRegisterMenuItem(string menuItemName);

        void RegisterRoutingAddressType(string prefix);

        void MessageReceived(OzConnectionSMS sms);

        void DeliveryReportReceived(OzConnectionDeliveryReport report);

        /// <summary>
        /// The interval is given in seconds; IConnectionEvents.OnPoll is the event meant for these
        /// periodic checks for new messages.
        /// </summary>
        void StartPolling(int seconds);
        void StopPolling();

        void RequestDisconnection();
        void ConnectionBrokenRequestReconnect();

        /// <summary>
        /// Each takes the same OzConnectionSMS object that the outcome refers to.
        /// </summary>
        void OnSubmitAccepted(OzConnectionSMS sms);
        void OnSubmitRejected(OzConnectionSMS sms);


        #region //logwriter
        OzLogger Logwriter { get; }
        #endregion //logwriter

        #region // connectionState
        int DrvConnectionState { get; }
        bool ConnectionStateConnnected();
        #endregion //connectionState

        #region // factory methods
        string ProductName { get; }
        string ProductVersion { get; }
        string ProductUrl { get; }
        string ComputerId { get; }

        string Encrypt(string text);
        string Decrypt(string encodedText);

        bool CanLogMsgs { get; }
        bool CanLogComm { get; }

        string InstanceId { get; }
        string InstanceDir { get; }
        string ExeDir { get; }
        string NiceName { get; }
        int SubmitTimeoutAct { get; }
        int SubmitTimeout { get; set; }
        int WindowSize { get; set; }
        int ConnectRetry { get; set; }
        bool DeliveryReportRequest { get; set; }
        string PhoneNum { get; }
        IEnumerable<string> SentMessageId { get; }

        bool PollingEnabled { get; }
        #endregion factory methods
    } // IConnection
}
