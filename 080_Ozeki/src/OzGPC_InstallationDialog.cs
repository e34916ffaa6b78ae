/*
 * Shows install or download progress in a dialog whose body is swapped while it runs. Callers
 * drive it through the static ShowDialog, HideDialog, SetupInstallation and SetupDownload methods
 * rather than through the instance. Each of these raises a private static event, and each instance
 * built by CreateInstance subscribes to those events in its constructor and unsubscribes in
 * Dispose. Setup and download requests replace the body with a full-size list holding a status
 * control and a bottom bar with a Close button, while a hide request restores the small
 * placeholder body. Every body swap goes through changeContent, which disposes the previous body
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{

    /// <summary>
    /// Dialog that shows the progress of a product installation or download.
    /// </summary>
    public class OzGPC_InstallationDialog : OzGPC_DialogSimpleWindow
    {

        /// <summary>
        /// Appends the dialog's own stylesheet and script to the head entries supplied by the base
        /// class.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("InstallationDialog.css"));
            head.Add(new OzHtmlHead_Script("InstallationDialog.js"));

            return head;
        }

        #region LIFECYCLE
        /// <summary>
        /// Private, so instances come only from CreateInstance. The placeholder body is wrapped in
        /// a container because changeContent acts only when Content is an OzGPC_Container.
        /// Subscribing at the end means any later static request reaches this instance.
        /// </summary>
        private OzGPC_InstallationDialog()
        {
            OzGPC_List content = createSetupContent();
            OzGPC container = createContainer(content);

            this.Title = new OzGPC_Label("Ozeki Installer");
            this.Content = container;
            this.TitleIconSrc = "OzIcon_Essentials/cloud-computing_cc.svg";
            this.HideIfScreenSmall = true;
            this.SocketLinkEnabled = true;

            wireUpEvents();
        }

        /// <summary>
        /// Change the content of the dialog.
        /// </summary>
        /// <param name="to">The content to be changed to.</param>
        private void changeContent(OzGPC to)
        {
            // If Content has been set to anything other than a container, this method silently
            // does nothing.
            if (!(this.Content is OzGPC_Container container))
                return;

            container.SocketLinkEnabled = true;
            // The old body is disposed before it is replaced. For an OzGPC_ProductInstallStatus
            // this detaches it from the download and install managers, so a replaced status view
            // stops reacting to their events.
            container.Content?.Dispose();
            container.Change(to);
            // Sends the swapped body to the client through the socket link enabled above.
            container.Socket.Refresh();
        }

        /// <summary>
        /// Create the container of the dialog.
        /// </summary>
        /// <returns>The created container.</returns>
        private OzGPC createContainer(OzGPC content)
        {
            return new OzGPC_Container(content) { SocketLinkEnabled = true };
        }

        private void CloseBtnOnClick(object sender, OzAjaxUpdateArgs e)
        {
            HideDialog(sender);
        }
        #endregion

        /// <summary>
        /// Create the setup content.
        /// </summary>
        /// <returns>The created content.</returns>
        private OzGPC_List createSetupContent()
        {
            OzGPC_Label welcomeTextLbl = new OzGPC_Label("Scheduled for installation...", true);
            welcomeTextLbl.CSS.Box.Margin = "auto";
            welcomeTextLbl.CSSUpdate();

            OzGPC_List content = new OzGPC_List() { CSS = { Box = { Width = "360px", Height = "100px" } } };
            content.CSSUpdate();
            content.Add(welcomeTextLbl);
            return content;
        }

        /// <summary>
        /// Replaces the body with a download view for namePlusVersion plus the shared bottom bar.
        /// It can be called directly or reached through SetupDownload.
        /// </summary>
        public void PrepareForPreviewDownload(string namePlusVersion, string headerText)
        {
            OzGPC_List content = createListFullSize();
            OzGPC_ProductDownloadStatus downloadStatus = new OzGPC_ProductDownloadStatus(namePlusVersion, headerText);
            OzGPC bottom = createBottom();

            content.Add(downloadStatus);
            content.Add(bottom);

            changeContent(content);
        }

        /// <summary>
        /// The dependencies array is turned into a list, so a null array throws here before the
        /// body changes. The new status view uses these names to filter manager events.
        /// </summary>
        public void PrepareForInstallation(OzProductHeader productHeader, string[] dependencies)
        {
            OzGPC_List content = createListFullSize();
            OzGPC_ProductInstallStatus installStatus = new OzGPC_ProductInstallStatus(productHeader, dependencies.ToList());
            OzGPC bottom = createBottom();

            content.Add(installStatus);
            content.Add(bottom);

            changeContent(content);
        }

        private OzGPC_List createListFullSize()
        {
            // Zero item spacing and 100% width and height let the status view and bottom bar fill
            // the dialog body.
            OzGPC_List list = new OzGPC_List() { ItemDistance = "0", CSS = { Box = { Width = "100%", Height = "100%" } } };
            list.CSSUpdate();
            return list;
        }

        private OzGPC createBottom()
        {
            OzGPC_Label informationLbl = new OzGPC_Label("You may close this form. The installation process will continue in the background.");
            informationLbl.CSS.Color.Color = OzColor.Gray;
            informationLbl.CSS.Text.FontSize = "smaller";
            informationLbl.CSS.Text.FontStyle = OzFontStyle.Italic;
            informationLbl.CSS.Box.Margin = "auto";
            informationLbl.CSS.Box.MarginLeft = "0";
            informationLbl.CSSUpdate();

            OzGPC_Button closeBtn = new OzGPC_Button("Close");
            closeBtn.AddClass("OzBlueControlButton OzControlButton");
            closeBtn.JS.InitScript(OzScriptType.OnClick, "hideDialog(" + this.ID + ", 'False');");
            closeBtn.JS.InitScript(OzScriptType.OnClick, null);
            // The server-side click handler goes through the static HideDialog. Because of that,
            // every subscribed dialog instance hides and resets, not only this one.
            closeBtn.JS.OnClick += CloseBtnOnClick;

            OzGPC_List bottom = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "2px" };
            bottom.AddClass("InstallBottom");
            bottom.Add(informationLbl);
            bottom.Add(closeBtn);

            return bottom;
        }

        /// <summary>
        /// Checked once outside the lock so repeated calls skip locking. It is checked again inside
        /// because another thread may have finished disposing while this one waited.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                // Removes this instance from the static events before base disposal; while
                // subscribed, the events keep a reference to it and would keep calling into it.
                wireDownEvents();

                base.Dispose();
            }
        }

        #region EVENTS

        /// <summary>
        /// Static, so these events are shared by all instances, and each static request method
        /// below reaches every dialog that has subscribed.
        /// </summary>
        private static event EventHandler OnShowRequested;
        private static event EventHandler OnHideRequested;
        private static event EventHandler<OzEventArgs<OzProductHeader, string[]>> OnSetupRequested;
        private static event EventHandler<OzEventArgs<string, string>> OnPreviewDownloadRequested;

        /// <summary>
        /// Show the dialog.
        /// </summary>
        /// <param name="sender">The sender of the method.</param>
        public static void ShowDialog(object sender)
        {
            OnShowRequested.Raise(sender);
        }

        /// <summary>
        /// Hide the dialog.
        /// </summary>
        /// <param name="sender">The sender of the method.</param>
        public static void HideDialog(object sender)
        {
            OnHideRequested.Raise(sender);
        }

        /// <summary>
        /// Setup the instalation process.
        /// </summary>
        public static void SetupInstallation(object sender, OzProductHeader header, string[] dependencies)
        {
            OzEventArgs<OzProductHeader, string[]> eventArgs = new OzEventArgs<OzProductHeader, string[]>(header, dependencies);
            OnSetupRequested.Raise(sender, eventArgs);
        }

        public static void SetupDownload(object sender, string namePlusVersion, string headerText)
        {
            OzEventArgs<string, string> eventArgs = new OzEventArgs<string, string>(namePlusVersion, headerText);
            OnPreviewDownloadRequested.Raise(sender, eventArgs);
        }

        private void wireUpEvents()
        {
            OnShowRequested += OzGPC_InstallationProcessDialog_OnShowRequested;
            OnHideRequested += OzGPC_InstallationProcessDialog_OnHideRequested;
            OnSetupRequested += OzGPC_InstallationProcessDialog_OnSetupRequested;
            OnPreviewDownloadRequested += OzGPC_InstallationDialog_OnPreviewDownloadRequested;
        }

        private void wireDownEvents()
        {
            OnShowRequested -= OzGPC_InstallationProcessDialog_OnShowRequested;
            OnHideRequested -= OzGPC_InstallationProcessDialog_OnHideRequested;
            OnSetupRequested -= OzGPC_InstallationProcessDialog_OnSetupRequested;
            OnPreviewDownloadRequested -= OzGPC_InstallationDialog_OnPreviewDownloadRequested;
        }

        private void OzGPC_InstallationProcessDialog_OnShowRequested(object sender, EventArgs e)
        {
            this.Show();
            this.ShowUsingSocket();
        }

        /// <summary>
        /// Hides only when the dialog is open, but always resets the body to the placeholder. The
        /// reset disposes the current status view through changeContent, so the next setup request
        /// builds a fresh one.
        /// </summary>
        private void OzGPC_InstallationProcessDialog_OnHideRequested(object sender, EventArgs e)
        {
            if (this.IsOpened)
            {
                this.HideUsingSocket();
            }

            OzGPC_List content = createSetupContent();
            changeContent(content);
        }

        /// <summary>
        /// Unpacks the product header and dependency names and hands them to
        /// PrepareForInstallation.
        /// </summary>
        private void OzGPC_InstallationProcessDialog_OnSetupRequested(object sender, OzEventArgs<OzProductHeader, string[]> e)
        {
            OzProductHeader header = e.Item1;
            string[] dependencies = e.Item2;
            PrepareForInstallation(header, dependencies);
        }

        private void OzGPC_InstallationDialog_OnPreviewDownloadRequested(object sender, OzEventArgs<string, string> e)
        {
            string namePlusVersion = e.Item1;
            string headerText = e.Item2;
            PrepareForPreviewDownload(namePlusVersion, headerText);
        }

        #endregion

        /// <summary>
        /// Creates new instance of this class.
        /// </summary>
        /// <returns>The created instance.</returns>
        public static OzGPC_InstallationDialog CreateInstance()
        {
            return new OzGPC_InstallationDialog();
        }

    }

}
