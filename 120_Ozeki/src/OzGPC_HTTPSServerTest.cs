/*
 * Runs a small HTTPS test server from a settings page, letting the user pick a port, start or stop
 * the server and open its page. The start button builds an OzWebServerTest on the chosen port and
 * hands it SendResponse as the page generator, the stop button tears it down, and both keep the
 * bold state label in step. The HttpsServer property is the shared state between the handlers:
 * starting replaces any previous instance, stopping nulls it, and Dispose stops it without
 * touching the label.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// GPC component to start/stop a test HTTPS server.
    /// </summary>
    public class OzGPC_HTTPSServerTest : OzGPC_List
    {
        /// <summary>
        /// Gets the Ozeki.Base.OzGPC_Button object for starting the server.
        /// </summary>
        public OzGPC_Button StartBtn { get; private set; }
        /// <summary>
        /// Gets the Ozeki.Base.OzGPC_Button object for viewing the test web page.
        /// </summary>
        public OzGPC_Button ViewBtn { get; private set; }
        /// <summary>
        /// Gets the Ozeki.Base.OzGPC_Button object for stopping the server.
        /// </summary>
        public OzGPC_Button StopBtn { get; private set; }
        /// <summary>
        /// Gets the Ozeki.Base.OzWebServerTest object. This is a test server that serves page via only one port at a time.
        /// </summary>
        public OzWebServerTest HttpsServer { get; private set; }
        /// <summary>
        /// Holds the port the server listens on; it is read on every start and view click, so
        /// changing it while a server runs only affects the next start or view.
        /// </summary>
        private OzGPC_NumberPickerDouble _portPicker = null;
        /// <summary>
        /// Shows whether a server is running; its text is rewritten and refreshed by
        /// StartBtn_OnClick and StopHttpsServer.
        /// </summary>
        private OzGPC_Label _stateLabel = null;

        public OzGPC_HTTPSServerTest()
            : base()
        {
            this.ItemDistance = "10px";

            OzGPC_SectionTitle title = new OzGPC_SectionTitle("HTTPS server test");
            this.Add(title);

            // Defaults to port 9000 and limits the choice to the valid TCP range 0 to 65535.
            this._portPicker = new OzGPC_NumberPickerDouble(9000, 0, 65535);
            this.Add_LabeledGPC("Server port number: ", _portPicker, "auto", "auto");

            this._stateLabel = new OzGPC_Label("Server is not running.");
            this._stateLabel.CSS.Box.MarginBottom = "8px";
            this._stateLabel.CSSUpdate();
            this._stateLabel.Bold = true;
            this.Add(_stateLabel);

            this.StartBtn = new OzGPC_Button("Start HTTPS server", "150px");
            this.StartBtn.Class = "OzGreenControlButton OzControlButton";
            this.StartBtn.JS.OnClick += this.StartBtn_OnClick;
            this.Add(this.StartBtn);
            
            this.StopBtn = new OzGPC_Button("Stop HTTPS server", "150px");
            this.StopBtn.Class = "OzRedControlButton OzControlButton";
            this.StopBtn.JS.OnClick += this.StopBtn_OnClick;
            this.Add(this.StopBtn);

            this.ViewBtn = new OzGPC_Button("Go to page", "150px");
            this.ViewBtn.Class = "OzBlueControlButton OzControlButton";
            this.ViewBtn.JS.OnClick += this.ViewBtn_OnClick;
            this.Add(this.ViewBtn);
        }

        private void StopBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Passing true resets the label to "not running"; the alert below is shown whether or
            // not a server was actually running.
            this.StopHttpsServer(true);
            this.AlertAllBrowsers("HTTPS server stopped.");
        }

        private void ViewBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Process.Start(new ProcessStartInfo("https://localhost:" + this._portPicker.Value.ToString()) { UseShellExecute = true });
        }

        private void StartBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                // Stops any running instance first so only one server exists at a time; the label
                // reset this causes is overwritten below once the new server runs.
                StopHttpsServer();
                this.HttpsServer = new OzWebServerTest(new string[] { "https://localhost:" + this._portPicker.Value.ToString() + "/" }, SendResponse);
                this.HttpsServer.Run();
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Info, "Webserver running...");
                this.AlertAllBrowsers("Successfully started HTTPS server on port: " + _portPicker.Value.ToString());
                this._stateLabel.Text = "Server is running on port " + this._portPicker.Value.ToString() + ".";
                this._stateLabel.Refresh();
            }
            catch (Exception exception)
            {
                // Any failure while building or running the server is logged and reported to the
                // browsers; the state label is left as it was.
                OzLoggerAdvanced.LogException(exception, "An error occured ");
                this.AlertAllBrowsers("HTTPS server start failed.");
            }
        }

        /// <summary>
        /// Does nothing when no server exists; otherwise stops and releases it, and updates the
        /// label only when isRefresh is true so Dispose can skip UI work.
        /// </summary>
        private void StopHttpsServer(bool isRefresh = true)
        {
            if (this.HttpsServer == null)
                return;
            this.HttpsServer.Stop();
            this.HttpsServer = null;
            if (isRefresh)
            {
                this._stateLabel.Text = "Server is not running.";
                this._stateLabel.Refresh();
            }
        }

        private static string SendResponse(HttpListenerRequest request)
        {
            // Ignores the request and returns the same greeting page stamped with the server's
            // current local time, so each reload shows a new time.
            return string.Format("<HTML><BODY>Hello World.<br>{0}</BODY></HTML>", DateTime.Now);
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;
            // Checks IsDisposed again inside the lock so two concurrent Dispose calls cannot both
            // release the controls.
            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                // Stops the server before the label is disposed, passing false so the label is not
                // refreshed during teardown.
                this.StopHttpsServer(false);

                if (_stateLabel != null)
                {
                    _stateLabel.Dispose();
                    _stateLabel = null;
                }

                if (this.StartBtn != null)
                {
                    if (this.StartBtn.JS != null)
                        this.StartBtn.JS.OnClick -= this.StartBtn_OnClick;
                    this.StartBtn.Dispose();
                    this.StartBtn = null;
                }

                if (this.StopBtn != null)
                {
                    if (this.StopBtn.JS != null)
                        this.StopBtn.JS.OnClick -= this.StopBtn_OnClick;
                    this.StopBtn.Dispose();
                    this.StopBtn = null;
                }

                if (this.ViewBtn != null)
                {
                    if (this.ViewBtn.JS != null)
                        this.ViewBtn.JS.OnClick -= this.ViewBtn_OnClick;
                    this.ViewBtn.Dispose();
                    this.ViewBtn = null;
                }
                base.Dispose();
            }
        }
    }
}
