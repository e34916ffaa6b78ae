/*
 * Details page for a dialer job that shows a popup when the job starts delivering, and another
 * with sent and failed counts when it completes. IndexB and the Ajax update read the job ID from
 * the request and pass it to SetJob. SetJob moves the event handlers from the old job to the new
 * one and rearms both popups. A popup is triggered either on page load, from the job's current
 * state, or by the job's OnStarted and completed-property events. The page's _show flags and the
 * job's Done flags keep a popup from repeating, and Dispose unhooks the handlers and disposes both
 * boxes.
 */
using System.Linq;
using Ozeki.Core.General;
using Ozeki.Web;

namespace Ozeki
{
    public class Page_DialerJobDetails<T> : Page_Details<T> where T : OzDialerJob, new()
    {
        /// <summary>
        /// The job currently shown; its events stay hooked to this page for as long as it is set.
        /// </summary>
        private T _job = null;
        /// <summary>
        /// Rearmed by SetJob for each new job and cleared by IndexB once the started popup is
        /// shown, so reloading the same job does not show it again.
        /// </summary>
        private bool _showStarted = true;
        /// <summary>
        /// Rearmed by SetJob and cleared after the completed popup is shown, either on load or from
        /// the completed event.
        /// </summary>
        private bool _showCompleted = true;
        private OzGPC_MessageBox _popupMessageDeliveryStarted;
        /// <summary>
        /// Created empty; its Text is rebuilt from the job's counts each time it is shown.
        /// </summary>
        private OzGPC_MessageBox _popupMessageDeliveryCompleted;

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // IsDisposed is checked again inside the lock, so two threads racing into Dispose
            // cannot both tear the page down.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // SetJob hooks these three handlers together, so they are unhooked together, and
                // only when a job was bound.
                if (_job != null)
                {
                    _job.OnStarted -= TasksToExecute_OnStarted;
                    _job.OnPropertyChanged -= _job_OnPropertyChanged;
                    _popupMessageDeliveryCompleted.OnMessageArrived -= _popupMessageDeliveryCompleted_OnMessageArrived;
                }

                if (_popupMessageDeliveryStarted != null)
                {
                    _popupMessageDeliveryStarted.Dispose();
                    _popupMessageDeliveryStarted = null;
                }
                if (_popupMessageDeliveryCompleted != null)
                {
                    _popupMessageDeliveryCompleted.Dispose();
                    _popupMessageDeliveryCompleted = null;
                }

                base.Dispose();
            }
        }

        public Page_DialerJobDetails(OzItemManager DialerJobManager) : base(DialerJobManager)
        {
            CSS.Box.Width = "100%";
            CSSUpdate();

            // The started popup's content is fixed and built once; the completed popup gets its
            // content when it is shown.
            this._popupMessageDeliveryStarted = new OzGPC_MessageBox(MessageDeliveryStartedPopup("Message Delivery Started", "MessageDeliveryStarted.png"));
            this._popupMessageDeliveryCompleted = new OzGPC_MessageBox();
        }

        protected OzGPC_List MessageDeliveryStartedPopup(string title, string imagePath)
        {
            OzGPC_List mainContainer = new OzGPC_List();

            OzGPC_Label label = new OzGPC_Label(title);
            label.CSS.Text.FontSize = "18px";
            label.CSSUpdate();
            mainContainer.Add(label);

            OzGPC_Image image = new OzGPC_Image(imagePath);
            image.CSS.Box.Height = "48px";
            image.CSSUpdate();

            mainContainer.Add(image);
            mainContainer.CSS.Box.AlignItems = BoxAlignItems.Center;
            mainContainer.CSSUpdate();
            return mainContainer;
        }

        private void ShowStartedMessageBox()
        {
            _popupMessageDeliveryStarted.Show();
        }

        /// <summary>
        /// Reads the counts when the popup is shown. For example, 8 successes and 2 failures give
        /// "Message delivery completed.&lt;br /&gt;8 messages sent, 2 failed." The layout is
        /// rendered to HTML, and the temporary container is then disposed because only its HTML is
        /// kept.
        /// </summary>
        private void ShowCompletedMessageBox()
        {
            int success = _job.SuccessCount;
            int failure = _job.FailureCount;

            var mainContainer = this.MessageDeliveryStartedPopup("Message delivery completed.<br />" + success + " messages sent, " + failure + " failed.", "MessageDeliveryStarted.png");

            _popupMessageDeliveryCompleted.Text = mainContainer.GetHTML(null);
            _popupMessageDeliveryCompleted.Show();
            mainContainer.Dispose();
            mainContainer = null;
        }

        private void TasksToExecute_OnStarted(object sender, System.EventArgs e)
        {
            // Skipped when the job already records the started popup as done; this handler does
            // not set that flag.
            if (_job.DonePopupMessageDeliveryStarted)
                return;

            // Contains keeps repeated start events from adding the box to the page twice.
            if (!this.Contains(_popupMessageDeliveryStarted))
                this.Add(_popupMessageDeliveryStarted);

            ShowStartedMessageBox();
        }

        private void _job_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            // Only a change to the "completed" property matters here; all other property changes
            // are ignored.
            if (e.Property == "completed")
            {
                if (_showCompleted && !_job.DonePopupMessageDeliveryCompleted)
                {
                    if (!this.Contains(_popupMessageDeliveryCompleted))
                        this.Add(_popupMessageDeliveryCompleted);
                    ShowCompletedMessageBox();
                    _showCompleted = false;
                }
            }
        }

        private void _popupMessageDeliveryCompleted_OnMessageArrived(object sender, OzMessageBoxArgs e)
        {
            // Marking the job means neither this page nor a later visit shows the completed popup
            // for this job again.
            _job.DonePopupMessageDeliveryCompleted = true;
        }

        /// <summary>
        /// Returns without any change if there is no item manager, the decoded ID is unknown, or
        /// the job is already bound. In the last case the cleared _show flags stay cleared.
        /// </summary>
        private void SetJob(string rawId)
        {
            if (itemManager == null)
                return;

            var id = OzHttpUtility.UrlDecode(rawId);
            if (!itemManager.ContainsKey(id))
                return;

            T job = itemManager[id];
            if (job == this._job)
                return;

            // The old job is unhooked first, so its events no longer reach this page after the
            // switch.
            if (this._job != null)
            {
                this._job.OnStarted -= TasksToExecute_OnStarted;
                this._job.OnPropertyChanged -= _job_OnPropertyChanged;
                _popupMessageDeliveryCompleted.OnMessageArrived -= _popupMessageDeliveryCompleted_OnMessageArrived;
            }

            this._job = job;

            if (job != null)
            {
                this._job.OnStarted += TasksToExecute_OnStarted;
                this._job.OnPropertyChanged += _job_OnPropertyChanged;
                _popupMessageDeliveryCompleted.OnMessageArrived += _popupMessageDeliveryCompleted_OnMessageArrived;

                // Both popups are rearmed for the newly bound job.
                _showCompleted = true;
                _showStarted = true;
            }
        }

        /// <summary>
        /// Without an ID parameter name, an ID in the request or a bound job, the page renders as
        /// base does. Completed takes priority over started, so a finished job shows only the
        /// completed popup.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {

            if (string.IsNullOrEmpty(idname))
            {
                base.IndexB(r);
                return;
            }

            if (!r.RequestParamList.ContainsKey(idname))
            {
                base.IndexB(r);
                return;
            }

            SetJob(r.RequestParamList[idname]);

            if (_job == null)
            {
                base.IndexB(r);
                return;
            }

            if (_job.IsCompleted && _showCompleted)
            {
                if (!_job.DonePopupMessageDeliveryCompleted)
                {
                    this.Add(_popupMessageDeliveryCompleted);
                    ShowCompletedMessageBox();
                    _showCompleted = false;
                }
            }
            else if (_job.IsStarted && _showStarted)
            {
                this.Add(_popupMessageDeliveryStarted);
                ShowStartedMessageBox();
                _showStarted = false;
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Reads the job ID from the "a" parameter. For example, "Details&amp;id=42" splits into
        /// "Details" and "id=42", and then into "id" and "42". When either part equals idname, job
        /// "42" is bound. Only the second &amp;-segment is inspected, and base runs in every case.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            if (r.RequestParamList.ContainsKey("a"))
            {
                string[] s = r.RequestParamList["a"].Split('&');
                if (s.Length > 1)
                {
                    var list = s[1].Split('=').ToList();
                    if (list.Count == 2)
                    {
                        if (list.Contains(idname))
                        {
                            SetJob(list[1]);
                        }
                    }
                }
            }

            return base.IndexAjax_UpdateRequestedByID(r);
        }
    }
}
