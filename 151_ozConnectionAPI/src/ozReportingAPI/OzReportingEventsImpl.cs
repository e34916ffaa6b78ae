using System.Collections;
using System.Xml;
using CyneTra;

namespace ozReportingAPI {

    /// <summary>
    /// Base class for reporting modules: the host reports every envelope event to it. Every
    /// handler does nothing unless overridden.
    /// </summary>
    public class OzReportingEventsImpl {
        public IReporting Server;

        public void DoInit(IReporting myServer) {
            Server = myServer;
            this.OnInit();
        }

        public virtual void OnInit() {
        }
        public virtual void OnShutdown() {
        }
        public virtual string GetInstanceName() {
            return GetType().FullName;
        }
        public virtual object OnMenuItemClick(Hashtable actionParams, string menuItemName) {
            return "";
        }
        public virtual object OnFormPost(Hashtable postData, string menuItemName) {
            return "";
        }

        /// <summary>
        /// Writes the module's report in the given format ("xml" into xm); returns the text of the
        /// export, "" when the module has none.
        /// </summary>
        public virtual string Export(string format, string toExport, string repDirection, ozHashtable actionParams, XmlTextWriter xm, ozDatabase.ozSQL db = null) {
            return "";
        }

        public virtual void OnEnvelopeReceived(OzReportingSms msg) {
        }
        public virtual void OnEnvelopeAcceptedForDelivery(OzReportingSms msg) {
        }
        public virtual void OnEnvelopeDeliveredToNetwork(OzReportingSms msg) {
        }
        public virtual void OnEnvelopeDeliveredToHandset(OzReportingSms msg) {
        }
        public virtual void OnEnvelopeDeliveryFailed(OzReportingSms msg, string errorMessage) {
        }
    }
}
