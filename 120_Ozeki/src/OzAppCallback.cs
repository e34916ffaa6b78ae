using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// This class stands for callback bettween an OzAppExe instance and c# or vb app.
    /// 
    /// 1. OzFeatureApps.Instance.StartC(OzAppManager.Instance.GetByName("HelloWorld123")); starts an OzAppExe instance. Any com is suspended at the start.
    /// 2. OzAppManager.Instance.GetByName("HelloWorld123").Start(); 
    /// 
    /// OzAppExe.StartAppNow() will pass an entered point to the ".Exe" to the instance. 
    /// The callback gets passed into the app. 
    /// Sending and reecieving messages occur thrugh obejct the callback.
    /// </summary>

    [DoNotObfuscate]
    public class OzAppCallback
    {
        /// <summary>
        /// The host is fixed at construction; every Send and Subscribe call forwards to it.
        /// </summary>
        internal OzAppExeBase Host;
        internal object App;
        public OzDelegateEventLogWriter EventLogWriter;

        public OzAppCallback(OzAppExeBase host)
        {
            Host = host;
        }

        public void SetApp(object app)
        {
            App = app;
        }

        private void writeEventLog(string msg)
        {
            if (EventLogWriter == null)
            {
                return;
            }

            // Logging is optional; without a writer these messages are dropped.
            EventLogWriter(msg);
        }

        public string Send(string connection, string message, Dictionary<string, string> tags = null)
        {
            // The arrows are HTML-escaped, so the log text is meant to be shown in a web page.
            writeEventLog("--&gt; (" + connection + ") " + message);
            return Host.Send(connection, message, tags);
        }

        public string SendMessage(OzMessage msg)
        {
            writeEventLog("--&gt; (" + msg.ToConnection + ") " + msg.ToString());
            return Host.SendMessage(msg);
        }

        public void Subscribe(string connection)
        {
            writeEventLog("--- Subscribe " + connection);
            Host.Subscribe(connection);
        }

        public void Unsubscribe(string connection)
        {
            writeEventLog("--- Unsubscribe " + connection);
            Host.Unsubscribe(connection);
        }

        public void Log(string message)
        {
            writeEventLog("*** Log: " + message);
        }

        public void Start(out string runTimeError)
        {
            writeEventLog("--- Start");
            // The method on the loaded app is found by name at run time. A failure comes back in
            // runTimeError instead of being thrown.
            OzReflection.InvokeMethod(App, "Start", new object[0], out runTimeError);
        }

        public void Stop(out string runTimeError)
        {
            writeEventLog("--- Stop");
            OzReflection.InvokeMethod(App, "Stop", new object[0], out runTimeError);
        }
        
        public void Receive(OzMessage msg, out string runTimeError)
        {
            writeEventLog("&lt;-- (" + msg.FromConnection + ") " + msg.Text);
            OzReflection.InvokeMethod(App, "Receive", new object[] { msg }, out runTimeError);
        }        
    }
}
