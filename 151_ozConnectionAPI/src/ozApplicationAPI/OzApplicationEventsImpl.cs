using System.Collections;
using System.Windows.Forms;

namespace ozApplicationAPI {

    /// <summary>
    /// Base class for application (service) modules: every handler has a harmless default, so an
    /// application overrides only the events it handles.
    /// </summary>
    public class OzApplicationEventsImpl {
        public IApplication SmsServer;

        protected OzApplicationDescription Description = new OzApplicationDescription();

        // distributes the specific events by calling respective branches
        public void DoAssemblyLoaded(string assemblyPath) {
            this.OnLoaded(assemblyPath);
        }

        /// <summary>
        /// SmsServer is stored before OnInit runs, because OnInit overrides call back into the host.
        /// </summary>
        public void DoInit(IApplication myServer) {
            SmsServer = myServer;
            this.OnInit();
        }

        public virtual void OnLoaded(string assemblyPath) {
        }
        public virtual void OnInit() {
        }
        public virtual void OnShutdown() {
        }
        public virtual void OnEnable() {
        }
        public virtual void OnDisable() {
        }
        public virtual OzApplicationDescription OnGetDescription() {
            return Description;
        }
        public virtual string GetInstanceName() {
            return OnGetDescription().ServiceName;
        }

        /// <summary>
        /// Tabs of the host's configuration form; every tab is shown unless overridden.
        /// </summary>
        public virtual bool OnGetConfigFormTabVisibility(string tabName) {
            return true;
        }

        /// <summary>
        /// A menu item click returns text, html, a form or a settings Hashtable to display; ""
        /// means nothing.
        /// </summary>
        public virtual object OnMenuItemClick(string menuItemName) {
            return "";
        }
        public virtual object OnMenuItemClick(Hashtable actionParams, string menuItemName) {
            return OnMenuItemClick(menuItemName);
        }
        public virtual object OnFormPost(Hashtable postData, string menuItemName) {
            return "";
        }

        /// <summary>
        /// The host calls OnMessageReceviedSendResponse for each received message; by default it
        /// passes the message to OnMessageReceived and gives no response.
        /// </summary>
        public virtual bool OnMessageReceviedSendResponse(OzApplicationSMS sms, out OzApplicationSMS responseSms) {
            responseSms = null;
            return OnMessageReceived(sms);
        }
        public virtual bool OnMessageReceived(OzApplicationSMS sms) {
            return false;
        }

        // delivery events of the messages this application sent
        public virtual bool OnMessageDeliveredToNetwork(OzApplicationSMS sms) {
            return true;
        }
        public virtual bool OnMessageDeliveryToNetworkFailed(OzApplicationSMS sms) {
            return true;
        }
        public virtual bool OnMessageDeliveredToHandset(OzApplicationSMS sms) {
            return true;
        }
        public virtual bool OnMessageDeliveryToHandsetFailed(OzApplicationSMS sms) {
            return true;
        }
    }
}
