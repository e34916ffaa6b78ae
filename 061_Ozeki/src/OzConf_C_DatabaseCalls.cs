/*
 * Holds the settings for a database-driven call connection: the SQL that polls an outgoing-call
 * table, records each call's progress, looks up call scripts and logs incoming calls. Each
 * property is a serialized data member shown as an editor on the Send or Receive tab, and Order
 * sets its place in the form. Four statements override inherited properties so they can carry
 * call-specific form attributes. createDefaultScripts fills every statement, inherited ones
 * included, with defaults that use $-prefixed keywords such as $id for per-call values.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_C_DatabaseCalls", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SQL Calls", ShortName = "SQL")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    public class OzConf_C_DatabaseCalls : OzConf_C_DatabaseMessaging
    {
        /// <summary>
        /// Picks the script format from the OzCallScriptLocation values through an enum combo box.
        /// It shares Order 200 with SQLLookupMessage, but that editor sits in the Scripts group
        /// box, not Polling.
        /// </summary>
        [DataMember]
        [OzA_Form("ScriptContent", Order = 200, Description = "The msg field an contain various content formats. Please select which one you use.", TabPage = "Send", GroupBox = "Polling", LabelPosition = OzA.LabelPosition.Before, Label = "Script format", Type = typeof(OzGPC_ComboBox_Enum<OzCallScriptLocation>))]
        public OzCallScriptLocation ScriptContent { get; set; }

        /// <summary>
        /// The override only attaches this editor. Its default marks the row sent and stores
        /// $starttime and $callid against the same $id.
        /// </summary>
        [DataMember]
        [OzA_Form("SqlUpdateOnSuccessfulSubmit", Order = 100, Label = "", Description = "SQL UPDATE to use when the call is created", TabPage = "Send", GroupBox = "Sending", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public override string SQLUpdateOnSubmitAccepted { get; set; }

        /// <summary>
        /// The default copies $status and $error into the row, so a rejected call keeps its reason
        /// and end time.
        /// </summary>
        [DataMember]
        [OzA_Form("SqlUpdateOnSubmitFailure", Order = 110, Label = "", Description = "SQL UPDATE to use for a failed call", TabPage = "Send", GroupBox = "Sending", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public override string SQLUpdateOnSubmitRejected { get; set; }

        [DataMember]
        [OzA_Form("SqlUpdateOnDelivery", Order = 130, Label = "", Description = "SQL UPDATE if the cal has completed successfully", TabPage = "Send", GroupBox = "Sending", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public override string SQLUpdateOnSuccessfulDelivery { get; set; }

        /// <summary>
        /// Shown in the DTMF response group box. Its default only sets status to undelivered by
        /// $id, with no end time or error.
        /// </summary>
        [DataMember]
        [OzA_Form("SqlUpdateOnDeliveryFailure", Order = 140, Label = "", Description = "SQL UPDATE used if DTMF response is received", TabPage = "Send", GroupBox = "DTMF response", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public override string SQLUpdateOnDeliveryFailure { get; set; }

        /// <summary>
        /// The Popup lists $id and $phonenumber as the keywords this lookup may use, while the
        /// default only filters on $id.
        /// </summary>
        [DataMember]
        [OzA_Form("SqlLoookupOZML", Order = 200, Label = "", Description = "This SQL is used to lookup the OzML script by ID.", TabPage = "Send", GroupBox = "Scripts", LabelPosition = OzA.LabelPosition.Above, Popup = "Available keywords are: $id, $phonenumber", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLLookupMessage { get; set; }

        [DataMember]
        [OzA_Form("SQLSelectReceiveStatement ", Order = 145, Label = "", TabPage = "Receive", GroupBox = "Receiving", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:160px; width:450px", Description = "SQL SELECT statement used to find scripts for incoming calls")]
        public string SQLSelectReceiveStatement { get; set; }

        /// <summary>
        /// The Below note sits under the input because the default puts '$msg' inside single
        /// quotes, where special characters in the text would break the statement.
        /// </summary>
        [DataMember]
        [OzA_Form("SQLInsertstatement", Order = 150, Label = "", TabPage = "Receive", GroupBox = "Receiving", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:160px; width:450px", Description = "SQL INSERT statement used for inserting records about incoming calls", Below = "Prior to insert, prepare the message text for special characters", BelowType = OzA.BelowType.UnderInput)]
        public override string SQLInsertStatement { get; set; }

        /// <summary>
        /// Overwrites all nine statements, including the inherited send-select and polling-update
        /// strings, so the defaults form one matching set of tables and columns.
        /// </summary>
        protected override void createDefaultScripts()
        {
            // Only rows with status 'send' are picked up. The next statement moves each one to
            // 'sending', so a later poll does not select it again.
            SQLSelectSendString = "SELECT id, sender, receiver, msg FROM ozekicallsout WHERE status='send'";
            SQLUpdateOnPollingWasSuccessful = "UPDATE ozekicallsout SET status='sending' WHERE id='$id'";
            // From 'sending' a row goes to 'sent' here or to $status on rejection. After that it
            // goes to 'delivered' or 'undelivered'.
            SQLUpdateOnSubmitAccepted = "UPDATE ozekicallsout SET status='sent', startime='$starttime', callid='$callid' WHERE id='$id'";
            SQLUpdateOnSubmitRejected = "UPDATE ozekicallsout SET status='$status',errormsg='$error', endtime='$endtime' WHERE id='$id'";
            SQLUpdateOnSuccessfulDelivery = "UPDATE ozekicallsout SET status='delivered', endtime='$endtime', ringduration='$ringduration', talkduration='$talkduration' WHERE id='$id'";
            SQLUpdateOnDeliveryFailure = "UPDATE ozekicallsout SET status='undelivered' WHERE id='$id'";
            // Incoming calls find their script by matching the caller's number against
            // ozekicallscripts.
            SQLSelectReceiveStatement = "SELECT id,msg FROM ozekicallscripts WHERE phonenumber='$caller'";
            // Every value, durations included, is written as a quoted string, one column for each
            // keyword in the same order.
            SQLInsertStatement = "INSERT INTO ozekicallsin (caller, dialed, msg, starttime, endtime, ringduration, talkduration,status,errormsg) VALUES ('$caller', '$dialed', '$msg', '$starttime', '$endtime', '$ringduration', '$talkduration', '$status', '$error')";
            SQLLookupMessage = "SELECT msg FROM ozekicallscripts WHERE id='$id'";
        }
    }
}
