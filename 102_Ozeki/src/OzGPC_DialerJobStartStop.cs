/*
 * Shows a horizontal row of Start and Stop buttons for one dialer job, followed by success-rate
 * and failure-rate labels. The constructor builds the four controls, subscribes to the job's
 * loading, started, stopped and property-change events, and sets the initial button states and
 * label texts. Only after that does it add the controls to the list. Lifecycle events refresh both
 * the buttons and the labels, while property changes refresh only the labels. Dispose unsubscribes
 * from the job and then detaches and disposes the buttons.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Bottom aligned Start and Stop buttons followed by two labels for displaying success and failure rates.
    /// </summary>
    public class OzGPC_DialerJobStartStop : OzGPC_List
    {
        OzDialerJob _job;
        OzGPC_Button _startButton;
        OzGPC_Button _stopButton;
        OzGPC_Label _successRate;
        OzGPC_Label _failureRate;

        void wireUpJobEvents()
        {
            if (_job == null)
                return;

            _job.OnLoadingStarted += job_OnLoadingStarted;
            _job.OnLoadingFinished += job_OnLoadingFinished;
            _job.OnStarted += job_OnStarted;
            _job.OnStopped += job_OnStopped;
            _job.OnPropertyChanged += job_OnPropertyChanged;
        }

        void wireDownJobEvents()
        {
            if (_job == null)
                return;

            _job.OnLoadingStarted -= job_OnLoadingStarted;
            _job.OnLoadingFinished -= job_OnLoadingFinished;
            _job.OnStarted -= job_OnStarted;
            _job.OnStopped -= job_OnStopped;
            _job.OnPropertyChanged -= job_OnPropertyChanged;
        }

        void job_OnLoadingStarted(object sender, EventArgs e)
        {
            updateButtonStates();
            updateLabelTexts();
        }

        void job_OnLoadingFinished(object sender, EventArgs e)
        {
            updateButtonStates();
            updateLabelTexts();
        }

        void job_OnStarted(object sender, EventArgs e)
        {
            updateButtonStates();
            updateLabelTexts();
        }

        void job_OnStopped(object sender, EventArgs e)
        {
            updateButtonStates();
            updateLabelTexts();
        }

        void job_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            // Only changes to SuccessCount or FailedProgress update the labels; any other property
            // name is ignored.
            if (e.Property != "SuccessCount" && e.Property != "FailedProgress")
                return;

            updateLabelTexts();
        }

        // Actual body:

        public OzGPC_DialerJobStartStop(OzDialerJob job) : base()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            // _job is stored first because every init and update call below reads it. The order of
            // creation does not set the display order: AddItems places Start before Stop, then the
            // success label, then the failure label.
            _job = job;
            initStopButton();
            initStartButton();
            initSuccessRateLabel();
            initFailureRateLabel();
            wireUpJobEvents();
            updateButtonStates();
            updateLabelTexts();

            base.AddItems(_startButton, _stopButton, _successRate, _failureRate);
        }

        void updateButtonStates()
        {
            // Both buttons are disabled while the job is loading or completed. Otherwise Stop is
            // enabled for a started job and Start for one that is not.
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
            _startButton = new OzGPC_Button(label: "Start");
            _startButton.Class = "OzGreenControlButton OzControlButton";
            // Click propagation is stopped in the page script before the server-side handler is
            // subscribed.
            _startButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            _startButton.JS.OnClick += startButton_OnClick;
        }

        void initStopButton()
        {
            _stopButton = new OzGPC_Button(label: "Stop");
            _stopButton.Class = "OzRedControlButton OzControlButton";
            _stopButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            _stopButton.JS.OnClick += stopButton_OnClick;
        }

        void initSuccessRateLabel()
        {
            _successRate = new OzGPC_Label();
            // Green text, bottom vertical alignment and flex centering are set, and CSSUpdate
            // applies these styles to the label.
            _successRate.CSS.Color.Color = OzColor.Green;
            _successRate.CSS.Box.VerticalAlign = BoxVerticalAlign.Bottom;
            _successRate.CSS.Box.Display = BoxDisplay.Flex;
            _successRate.CSS.Box.AlignItems = BoxAlignItems.Center;
            _successRate.CSSUpdate();
        }

        void initFailureRateLabel()
        {
            _failureRate = new OzGPC_Label();
            // Same layout as the success label, but in red.
            _failureRate.CSS.Color.Color = OzColor.Red;
            _failureRate.CSS.Box.VerticalAlign = BoxVerticalAlign.Bottom;
            _failureRate.CSS.Box.Display = BoxDisplay.Flex;
            _failureRate.CSS.Box.AlignItems = BoxAlignItems.Center;
            _failureRate.CSSUpdate();
        }


        // Event handlers

        void startButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // This flag is set on the job before Start runs. The job details screen's Start
            // handler only calls Start.
            _job.DonePopupMessageDeliveryStarted = true;
            _job.Start();
        }

        void stopButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _job.Stop();
        }

        // Helper methods


        void enableButton(OzGPC_Button btn)
        {
            // Null or disposed buttons are skipped, so late job events do nothing. Refresh sends
            // the enabled state and the opacity change to the page.
            if (btn == null || btn.IsDisposed)
                return;
            btn.Enabled = true;
            btn.CSS.Color.RemoveCSS(ColorPropertiesEnum.Opacity);
            btn.Refresh();
        }

        void disableButton(OzGPC_Button btn)
        {
            if (btn == null || btn.IsDisposed)
                return;
            btn.Enabled = false;
            btn.CSS.Color.Opacity = 0.5;
            btn.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // The second IsDisposed check inside the lock ensures that concurrent Dispose calls
            // unsubscribe and release the buttons only once.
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

            // The click handler is detached before the button is disposed. The field is then
            // nulled, so later state updates skip it.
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

        void updateLabelTexts()
        {
            // While loading, the success label shows the job's last loading reason, or
            // "Loading..." when that reason is null, and the failure label is blanked.
            if (_job.IsLoadingStarted)
            {
                updateLabelText(_successRate, _job.LastLoadingReason ?? "Loading...");
                updateLabelText(_failureRate, "");
                return;
            }

            // With no results yet, for example 0 successes and 0 failures, the sum is below 1 and
            // both labels are cleared. With 3 successes and 1 failure, the job's own rate texts
            // are shown instead.
            if (_job.SuccessCount + _job.FailureCount < 1)
            {
                updateLabelText(_successRate, "");
                updateLabelText(_failureRate, "");
                return;
            }

            updateLabelText(_successRate, _job.GetSuccessRateText());
            updateLabelText(_failureRate, _job.GetFailureRateText());
        }

        void updateLabelText(OzGPC_Label lbl, string text)
        {
            // Null or disposed labels are skipped so that job events after Dispose do nothing.
            // Refresh sends the new text to the page.
            if (lbl == null || lbl.IsDisposed)
                return;

            lbl.Text = text;
            lbl.Refresh();
        }
    }
}
