/*
 * Shows incoming SMS wall messages one at a time on a timer, with the welcome messages as a
 * starting screen and an optional control column. Messages announced by the message manager are
 * appended to a locked queue and removed again if they are deleted before display. On each timer
 * tick the oldest one is handed to the display page and the countdown restarts. Show clears the
 * page and lists the welcome messages in their configured order, while Start and Stop drive the
 * timer, the countdown and which button is dimmed. Config updates change the tick interval, and
 * Dispose detaches the handlers.
 */
using Ozeki.Common;
using Ozeki.Ext.SMS;
using Ozeki.Gui;
using Ozeki.Gui.InspectorModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    public class OzGPC_WelcomeDisplay : OzGPC_List
    {
        OzLogSource LogSource = OzAppSMSWall.Instance.M.LogSource;

        private Page_SMSDisplay _welcomeBody;
        private OzGPC_WelcomeButtons _welcomeButtons;
        private Timer _timer;
        /// <summary>
        /// This list holds the messages waiting for display, oldest first. It is guarded by locking
        /// the list itself, because the timer callback and the manager events may run on different
        /// threads.
        /// </summary>
        private List<OzWallSmsMessage> _smsQueue;

        public OzGPC_WelcomeDisplay(Boolean addControlPanel = true)
        {
            _welcomeBody = new Page_SMSDisplay();
            if (!addControlPanel)
            {
                _welcomeBody.CSS.Box.Height = "100%";
                _welcomeBody.CSSUpdate();
            }
            Add(_welcomeBody);
            if (addControlPanel)
            {
                createDisplayControlButtons();
            }
            // The timer, queue and subscriptions must exist before Show and Start, which stop and
            // start the timer and read the queue.
            setupDisplayTimer();
            _smsQueue = new List<OzWallSmsMessage>();
            subscribeForEvents();

            // Construction opens on the welcome messages and begins cycling at once. Show's call
            // to Stop also logs a stop message first.
            Show();
            Start();
        }

        private void setupDisplayTimer()
        {
            _timer = new Timer();
            _timer.Elapsed += Timer_Elapsed;
            Int32 displayDelay = OzAppSMSWall.SMSWallConfig.DisplayConfig.DisplayDelay;
            // With a zero delay the interval is left at the timer's default, since a timer
            // interval must be positive.
            if (displayDelay != 0)
            {
                _timer.Interval = displayDelay * 1000;
            }
        }

        private void subscribeForEvents()
        {
            OzAppSMSWall.Instance.OnClearSMSWall += Instance_OnClearSMSWall;
            OzSMSWallConfigManager.Instance.OnItemUpdated += Instance_OnItemUpdated;
            OzWallSmsMessageManager.Instance.OnDisplayMessage += SmsMessageManager_OnDisplayMessage;
            OzWallSmsMessageManager.Instance.OnItemDeleted += SmsMessageManager_OnItemDeleted;
            OzWallSmsMessage.OnMessageHighlightChanged += Sms_OnMessageHighlighted;
        }

        private void createDisplayControlButtons()
        {
            _welcomeButtons = new OzGPC_WelcomeButtons(_welcomeBody);
            _welcomeButtons.IsResponsive = true;
            _welcomeButtons.ShowWelcomeButton.JS.OnClick += ShowWelcomeButton_OnClick;
            _welcomeButtons.StartButton.JS.OnClick += StartButton_OnClick;
            _welcomeButtons.StopButton.JS.OnClick += StopButton_OnClick;
            DisableButton(_welcomeButtons.StopButton);
            EnableButton(_welcomeButtons.StartButton);
            Add(_welcomeButtons);
        }

        private void Instance_OnClearSMSWall(Object sender, EventArgs e)
        {
            ClearDisplay();
        }

        private void Instance_OnItemUpdated(Object sender, OzEventArgs<OzConf> e)
        {
            // The config manager raises this for any config item, so only changes to the SMS
            // wall's own config are acted on.
            if (e.Item.ID != OzAppSMSWall.SMSWallConfig.ID)
            {
                return;
            }

            ConfigUpdated();
        }

        private void ConfigUpdated()
        {
            // The timer is disabled while its interval changes and restarted only if it was
            // running, so a stopped display stays stopped.
            Boolean restartTimer = _timer.Enabled;
            _timer.Enabled = false;
            Double displayDelay = OzAppSMSWall.SMSWallConfig.DisplayConfig.DisplayDelay;
            if (displayDelay == 0)
            {
                // A zero delay becomes 0.1 s, which gives a 100 ms interval.
                displayDelay = .1;
            }
            _timer.Interval = displayDelay * 1000;
            if (restartTimer)
            {
                _timer.Start();
            }
            if (_welcomeButtons != null)
            {
                // The cast to Int64 applies to the delay alone, so the countdown gets its whole
                // seconds: a delay of 7 gives 70,000,000 ticks.
                _welcomeButtons.DisplayCounter.Counter.Reconfigure(new TimeSpan((Int64)displayDelay * (1000 * 10000)));
                _welcomeButtons.DisplayCounter.Refresh();
            }
        }

        private void SmsMessageManager_OnDisplayMessage(Object sender, OzEventArgs<OzWallSmsMessage> e)
        {
            OzWallSmsMessage message = e.Item;
            lock (_smsQueue)
            {
                _smsQueue.Add(message);
            }
        }

        private void SmsMessageManager_OnItemDeleted(Object sender, OzEventArgs<OzWallSmsMessage> e)
        {
            lock (_smsQueue)
            {
                // Drops a deleted message that has not been displayed yet. If the message is not
                // queued, nothing changes.
                _smsQueue.Remove(e.Item);
            }
        }

        private void Sms_OnMessageHighlighted(object sender, EventArgs e)
        {
            // The message raises this static event with itself as sender. A sender of any other
            // type reaches HighlightSms as null.
            _welcomeBody.HighlightSms(sender as OzWallSmsMessage);
        }

        void Show()
        {
            Stop();
            ClearDisplay();
            displayWelcomeMessages();
        }

        void displayWelcomeMessages()
        {
            // Welcome messages are listed by their Order value, and each is wrapped in a wall
            // message with only its text set.
            List<OzWelcomeMessage> allMessages = OzWelcomeMessageManager.Instance.Select().OrderBy(x => x.Order).Query().ToList();
            foreach(OzWelcomeMessage message in allMessages)
            {
                _welcomeBody.AddWelcomeMessage(new OzWallSmsMessage() { MessageText = message.Message });
            }
        }

        private void ShowWelcomeButton_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            Show();
        }

        private void StartButton_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            Start();
        }

        private void StopButton_OnClick(Object sender, OzAjaxUpdateArgs e)
        {
            Stop();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // No synchronizing object is set, so Elapsed fires on a thread-pool thread, and the
            // queue lock covers that. The countdown restarts on every tick, even when the queue
            // was empty and nothing new was shown.
            DisplayNextSms();
            if (_welcomeButtons != null)
            {
                _welcomeButtons.DisplayCounter.Counter.Restart();
            }
        }

        #region Display Controls

        void Start()
        {
            if (_welcomeButtons != null)
            {
                DisableButton(_welcomeButtons.StartButton);
                EnableButton(_welcomeButtons.StopButton);
            }
            // The first queued message, if there is one, is shown right away rather than after a
            // full interval.
            DisplayNextSms();
            _timer.Start();
            if (_welcomeButtons != null)
            {
                _welcomeButtons.DisplayCounter.Counter.Restart();
                _welcomeButtons.DisplayCounter.Refresh();
            }
            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, LogLevel.Notice, "Message display started");
        }

        void Stop()
        {
            if (_welcomeButtons != null)
            {
                DisableButton(_welcomeButtons.StopButton);
                EnableButton(_welcomeButtons.StartButton);
            }
            _timer.Stop();
            if (_welcomeButtons != null)
            {
                _welcomeButtons.DisplayCounter.Counter.Stop();
                // While stopped, the counter shows a dash instead of a frozen number.
                _welcomeButtons.DisplayCounter.Text = "-";
                _welcomeButtons.DisplayCounter.Refresh();
            }
            OzLogger.Log(OzAppSMSWall.Instance.LogSourceMessages, LogLevel.Notice, "Message display stopped");
        }

        void DisplayNextSms()
        {
            OzWallSmsMessage mes;
            lock (_smsQueue)
            {
                if (_smsQueue.Count == 0)
                {
                    return;
                }
                // First in, first out: the oldest queued message is removed inside the lock. The
                // page is updated outside the lock, so other threads are not held up during
                // rendering.
                mes = _smsQueue.First();
                _smsQueue.RemoveAt(0);
            }
            _welcomeBody.AddMessage(mes);
        }

        void ClearDisplay()
        {
            _welcomeBody.ClearMessages();
        }

        void EnableButton(OzGPC_Button button)
        {
            if (button == null)
            {
                return;
            }
            if (button.Enabled == true)
            {
                return;
            }
            button.Enabled = true;
            // Enabling removes the half opacity that DisableButton sets as the disabled look.
            button.CSS.Color.RemoveCSS(ColorPropertiesEnum.Opacity);
            button.Refresh();
        }

        void DisableButton(OzGPC_Button button)
        {
            if (button == null)
            {
                return;
            }
            if (button.Enabled == false)
            {
                return;
            }
            button.Enabled = false;
            button.CSS.Color.Opacity = .5;
            button.Refresh();
        }
        #endregion Display Controls

        #region IDispose
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // The check is repeated under SYNC so that two concurrent Dispose calls cannot both
            // run the teardown.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                disposeWelcomButtons();
                unsubscribeEvents();
                disposeTimer();

                OzSMSWallConfigManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
                base.Dispose();
            }
        }

        private void disposeWelcomButtons()
        {
            if (_welcomeButtons == null)
            {
                return;
            }
            // Click handlers are detached before the buttons are disposed. The field is then
            // nulled, so the null checks elsewhere skip the buttons afterwards.
            _welcomeButtons.ShowWelcomeButton.JS.OnClick -= ShowWelcomeButton_OnClick;
            _welcomeButtons.StartButton.JS.OnClick -= StartButton_OnClick;
            _welcomeButtons.StopButton.JS.OnClick -= StopButton_OnClick;
            _welcomeButtons.Dispose();
            _welcomeButtons = null;
        }

        void unsubscribeEvents()
        {
            OzAppSMSWall.Instance.OnClearSMSWall -= Instance_OnClearSMSWall;
            OzConfigManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
            OzWallSmsMessageManager.Instance.OnDisplayMessage -= SmsMessageManager_OnDisplayMessage;
            OzWallSmsMessageManager.Instance.OnItemDeleted -= SmsMessageManager_OnItemDeleted;
            OzWallSmsMessage.OnMessageHighlightChanged -= Sms_OnMessageHighlighted;
        }

        void disposeTimer()
        {
            if (_timer == null)
            {
                return;
            }
            // Stopping the timer and detaching the handler means later ticks no longer reach
            // DisplayNextSms.
            _timer.Stop();
            _timer.Elapsed -= Timer_Elapsed;
        }
        #endregion IDispose
    }
}
