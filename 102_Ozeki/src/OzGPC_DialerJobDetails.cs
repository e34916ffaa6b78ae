/*
 * Builds the details screen for one dialer job by adding Start and Stop tab buttons, an events tab
 * and a tasks grid tab to the standard entity details view. The constructor creates these
 * controls, subscribes to the job's loading, started and stopped events, and sets the initial
 * button states. Each of those job events re-runs updateButtonStates, so the buttons follow the
 * job's state. Dispose reverses this by unsubscribing from the job, then detaching and disposing
 * both buttons.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Controls the standard job details screen.
    /// Start and Stop tabs are added on the top, below the job name.
    /// </summary>
    internal class OzGPC_DialerJobDetails : OzGPC_EntityDetails
    {
        OzGPC_Button _startButton;
        OzGPC_Button _stopButton;
        OzDialerJob _job;

        /// <summary>
        /// Both buttons are disabled while the job is loading or completed. Otherwise exactly one
        /// is enabled: Stop when the job is started, Start when it is not. For example, a started
        /// job that is not loading has Start greyed out and Stop usable.
        /// </summary>
        void updateButtonStates()
        {
            if (_job.IsLoadingStarted || _job.IsCompleted)
            {
                disableButton(_startButton);
                disableButton(_stopButton);
            }
            else
            {
                if (_job.IsStarted)
                {
                    disableButton(_startButton);
                    enableButton(_stopButton);
                }
                else
                {
                    disableButton(_stopButton);
                    enableButton(_startButton);
                }
            }
        }

        void initStartButton()
        {
            // The tab has no content control (gpc is null), so the button that AddTab returns
            // serves only as a clickable control.
            var tab_start = new OzProvidedTabPage(label: "Start", gpc: null, buttonIcon: "", buttonVisibility: OzVisibility.Visible, buttonStyle: "OzGreenControlButton OzControlButton");
            _startButton = AddTab(tab_start);
            // The click script is flagged to stop propagation before the server-side OnClick
            // handler is attached.
            _startButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            _startButton.JS.OnClick += startButton_OnClick;
        }

        void initStopButton()
        {
            var tab_stop = new OzProvidedTabPage(label: "Stop", gpc: null, buttonIcon: "", buttonVisibility: OzVisibility.Visible, buttonStyle: "OzRedControlButton OzControlButton");
            _stopButton = AddTab(tab_stop);
            _stopButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            _stopButton.JS.OnClick += stopButton_OnClick;
        }

        void startButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _job.Start();
        }

        void stopButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _job.Stop();
        }

        // Helper methods


        void enableButton(OzGPC_Button btn)
        {
            // Null or disposed buttons are skipped, so job events that arrive during or after
            // Dispose leave released controls alone.
            if (btn == null || btn.IsDisposed)
                return;
            btn.Enabled = true;
            // Removing the opacity CSS undoes the 0.5 opacity that disableButton sets, and Refresh
            // pushes both changes to the page.
            btn.CSS.Color.RemoveCSS(ColorPropertiesEnum.Opacity);
            btn.Refresh();
        }

        void disableButton(OzGPC_Button btn)
        {
            if (btn == null || btn.IsDisposed)
                return;
            btn.Enabled = false;
            // Half opacity is the visual cue for the disabled state.
            btn.CSS.Color.Opacity = 0.5;
            btn.Refresh();
        }

        void wireUpJobEvents()
        {
            if (_job == null)
                return;

            _job.OnLoadingStarted += job_OnLoadingStarted;
            _job.OnLoadingFinished += job_OnLoadingFinished;
            _job.OnStarted += job_OnStarted;
            _job.OnStopped += job_OnStopped;
        }

        void wireDownJobEvents()
        {
            if (_job == null)
                return;

            _job.OnLoadingStarted -= job_OnLoadingStarted;
            _job.OnLoadingFinished -= job_OnLoadingFinished;
            _job.OnStarted -= job_OnStarted;
            _job.OnStopped -= job_OnStopped;
        }

        void job_OnLoadingStarted(object sender, EventArgs e)
        {
            updateButtonStates();
        }

        void job_OnLoadingFinished(object sender, EventArgs e)
        {
            updateButtonStates();
        }

        void job_OnStarted(object sender, EventArgs e)
        {
            updateButtonStates();
        }

        void job_OnStopped(object sender, EventArgs e)
        {
            updateButtonStates();
        }

        // Actual body:

        public OzGPC_DialerJobDetails(OzHttpRequestParams r, OzDialerJob job)
            : base(r: r, item: job)
        {
            // _job must be set first because every init and tab method reads it. The buttons must
            // exist before updateButtonStates sets their initial state.
            _job = job;
            initStartButton();
            initStopButton();
            addEventsTab();
            addTasksTab();
            wireUpJobEvents();
            updateButtonStates();
        }

        void addEventsTab()
        {
            var tab_log = OzGPC_EntityDetails.createTab_Events(_job);
            AddTab(tab_log);
        }

        void addTasksTab()
        {
            // The job's task manager supplies the grid, and its filter checkboxes are hidden
            // before the grid is wrapped in the Tasks tab.
            var gpc_taskGrid = _job.TaskManager.Admin(OzAdminType.Grid) as OzGPC_Grid<OzMessageDeliveryTask>;
            gpc_taskGrid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            var tab_taskGrid = new OzProvidedTabPage(label: "Tasks", gpc: gpc_taskGrid, buttonIcon: "events.svg", buttonVisibility: OzVisibility.Visible, buttonStyle: "OzBlueControlButton OzControlButton");
            AddTab(tab_taskGrid);
        }

        public override void Dispose()
        {
            // IsDisposed is checked once without the lock for a fast exit and again inside it, so
            // two concurrent Dispose calls unsubscribe and dispose the buttons only once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                wireDownJobEvents();
                disposeStartButton();
                disposeStopButton();
                base.Dispose();
            }
        }

        void disposeStartButton()
        {
            if (_startButton == null)
                return;

            // The click handler is detached before Dispose. The field is then cleared, so later
            // enable or disable calls see null and do nothing.
            if (_startButton.JS != null)
            {
                _startButton.JS.OnClick -= startButton_OnClick;
            }

            _startButton.Dispose();
            _startButton = null;
        }

        void disposeStopButton()
        {
            if (_stopButton == null)
                return;

            if (_stopButton.JS != null)
            {
                _stopButton.JS.OnClick -= stopButton_OnClick;
            }

            _stopButton.Dispose();
            _stopButton = null;
        }
    }
}
