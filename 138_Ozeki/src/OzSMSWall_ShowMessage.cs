/*
 * Implements a countdown counter and a label that shows it in browsers. OzCounter takes one second
 * off Value on each tick of a one-second timer; at zero it raises OnTimeElapsed and then either
 * reloads Interval (AutoReset) or stops. The label does not send every tick: on start it sends the
 * browser an expiry time and the settings, and on stop it sends a stop call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Policy;
using Ozeki.Ext.Business;

namespace Ozeki
{
    public class OzGPC_CounterLabel : OzGPC_Label
    {
        public OzCounter Counter;

        /// <summary>
        /// Subscribes before checking state. If the counter is already running, it shows the
        /// remaining value and pushes a start call to the browsers right away.
        /// </summary>
        public OzGPC_CounterLabel(OzCounter counter)
        {
            Counter = counter;
            Counter.OnStarted += startCounter;
            Counter.OnStopped += stopCounter;

            if (!counter.IsStarted)
                return;

            Text = Counter.Value.ToString();
            startCounter(null, System.EventArgs.Empty);
        }

        private void startCounter(object sender, System.EventArgs e)
        {
            // Sends the element ID, the expiry time, AutoReset as lowercase true/false, and the
            // interval in whole seconds. For example, a 90-second interval is sent as "90".
            ExecuteInAllBrowsers
                (
                 "startCounter('" + ID +
                 "', '" + getExpDate() +
                 "', " + Counter.AutoReset.ToString().ToLowerInvariant() +
                 ", " + Counter.Interval.TotalSeconds.ToString() +
                 ");"
                 );
        }

        private void stopCounter(object sender, System.EventArgs e)
        {
            ExecuteInAllBrowsers
                (
                 "stopCounter('" + ID + "');"
                 );
        }

        /// <summary>
        /// A stopped counter is displayed as "00:00:00", whatever value it still holds.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (!Counter.IsStarted)
                Text = "00:00:00";
            base.IndexB(r);
        }


        /// <summary>
        /// Expiry is now plus the remaining Value. With 5 minutes left, that gives a time 5 minutes
        /// from now in "yyyy-MM-dd HH:mm:ss" format.
        /// </summary>
        private string getExpDate()
        {
            return (OzDateTime.Now + Counter.Value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Unsubscribes and drops the reference but does not dispose the counter.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (Counter != null)
                {
                    Counter.OnStarted -= startCounter;
                    Counter.OnStopped -= stopCounter;
                    Counter = null;
                }
                base.Dispose();
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("OzGPC_CounterLabel.js"));
            return list;
        }
    }

    /// <summary>
    /// Interval resolution is only one second. Microsecond precisions are not supported.
    /// </summary>
    [Serializable]
    [OzA_Form("", Type = typeof(OzGPC_CounterLabel))]
    [OzA_List("", Type = typeof(OzGPC_CounterLabel))]
    [DataContract(Namespace = "Ozeki", Name = "OzCounter")]
    public class OzCounter : OzItem
    {
        /// <summary>
        /// The remaining time. It is a public field, so outside code can change it without any
        /// event being raised.
        /// </summary>
        public TimeSpan Value;

        public TimeSpan Interval { get; private set; }
        public bool IsStarted { get; private set; }
        public bool AutoReset { get; private set; }


        public event EventHandler OnStarted;
        public event EventHandler OnStopped;
        public event EventHandler OnTimeElapsed;

        private System.Timers.Timer _timer;
        private bool _isDisposed;


        /// <summary>
        /// A counter made with this constructor starts at once and stops when it reaches zero.
        /// </summary>
        public OzCounter(TimeSpan interval) : this(interval, true, false) { }
        public OzCounter(TimeSpan interval, bool start = true, bool autoReset = false)
        {
            Value = interval;
            Interval = interval;
            IsStarted = start;
            AutoReset = autoReset;
            init();
        }

        private void init()
        {
            // Ticks every 1000 ms. The timer is created even when the counter starts stopped, so
            // Start can enable it later.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += timer_Elapsed;

            if (!IsStarted)
                return;

            _timer.Start();
        }

        /// <summary>
        /// Resumes from the current Value. Restart is the method that reloads Interval.
        /// </summary>
        public void Start()
        {
            startStop(true);
            CallOnStarted();
        }

        public void Stop()
        {
            startStop(false);
            CallOnStopped();
        }

        public void Restart()
        {
            startStop(false);
            Value = Interval;
            startStop(true);
            CallOnStarted();
        }

        /// <summary>
        /// Remembers whether the timer was running, resets Interval and Value, raises OnStarted in
        /// every case, and then puts the timer back in its earlier state.
        /// </summary>
        public void Reconfigure(TimeSpan interval)
        {
            bool restart = _timer.Enabled;
            startStop(false);

            Interval = interval;
            Value = interval;
            CallOnStarted();

            startStop(restart);
        }

        /// <summary>
        /// Trace with Value 3 s: the ticks give 2 s, 1 s and then 0, and at 0 the event fires. A
        /// leftover below one second, such as 0.5 s, goes negative and is clamped to zero.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var ms = new TimeSpan(0, 0, 1);
            Value = Value.Subtract(ms);
            if (Value > TimeSpan.Zero)
                return;

            Value = TimeSpan.Zero;

            CallOnTimeElapsed();

            if (AutoReset)
                Value = Interval;
            else
                startStop(false);
        }

        /// <summary>
        /// Does nothing after disposal or without a timer. Otherwise it keeps IsStarted and the
        /// timer's Enabled flag equal.
        /// </summary>
        private void startStop(bool enabled)
        {
            if (_timer == null || _isDisposed)
                return;

            IsStarted = enabled;
            _timer.Enabled = enabled;
        }

        private void CallOnStarted()
        {
            OnStarted.Raise(this);
        }

        private void CallOnStopped()
        {
            OnStopped.Raise(this);
        }

        private void CallOnTimeElapsed()
        {
            OnTimeElapsed.Raise(this);
        }

        /// <summary>
        /// Stops, detaches and releases the timer. After this, every start or stop call does
        /// nothing.
        /// </summary>
        public override void Dispose()
        {
            if (!_isDisposed)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= timer_Elapsed;
                    _timer.Dispose();
                    _timer = null;
                }
                _isDisposed = true;
            }
        }
    }
}
