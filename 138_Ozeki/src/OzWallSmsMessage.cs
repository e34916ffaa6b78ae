/*
 * A serialisable incoming wall message carrying a moderation countdown and three flags: ignored,
 * visible on the display, and highlighted. A new message starts a countdown from the configured
 * moderation delay. When the countdown elapses and the message is not ignored, it raises
 * OnMessageDisplayable. Switching Ignore off raises the same event, and switching it on raises
 * OnMessageIgnore. The message manager subscribes to these per-message events, while highlight
 * changes go through one static event that every highlight button hears.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Incoming message", Plural = "Incoming messages", ShortName = "Text")]
    [DataContract(Name = "OzWallSmsMessage", Namespace = "Ozeki")]
    public class OzWallSmsMessage : OzSMSMessage_TextMessage 
    {
        private bool _isVisibleOnGui;
        private bool _ignore;

        [DataMember]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name { get; set; }

        [DataMember]
        [OzA_List("Message", Type = typeof(OzGPC_Label), Order=1000, Width="50%")]
        public override string MessageText { get; set; }
        [DataMember]
        [OzA_List("Countdown", Type = typeof(OzGPC_CounterLabel), Order=1001)]
        public OzCounter Countdown { get; set; }

        [DataMember]
        public DateTime InsertDate;

        /// <summary>
        /// Returns the message itself, so the list column's checkbox control receives the whole
        /// message; the next two properties do the same for their buttons.
        /// </summary>
        [OzA_List("Ignore", Type = typeof(OzGPC_SmsIgnoreCheckbox), Order = 1002)]
        public OzWallSmsMessage IgnoreCheckbox
        {
            get
            {
                return this;
            }
        }

        [OzA_List("Highlight", Type = typeof(OzGPC_SmsHighlightButton), Order = 1003)]
        public OzWallSmsMessage HighLightButton
        {
            get
            {
                return this;
            }
        }

        [OzA_List("Add to ignore list", Type = typeof(OzGPC_SmsIgnoreUserButton), Order = 1004)]
        public OzWallSmsMessage AddToIgnoreListButton
        {
            get
            {
                return this;
            }
        }

        [DataMember]
        public bool Ignore
        {
            get
            {
                return _ignore;
            }
            set
            {
                // Events fire only on an actual change and before _ignore is updated, so a handler
                // reading Ignore still sees the old value.
                if (!_ignore && value)
                {
                    CallOnMessageIgnore();
                }
                else if (_ignore && !value)
                {
                    CallOnMessageDisplay();
                }

                _ignore = value;
            }
        }

        [DataMember]
        public bool IsVisibleOnGui
        {
            get
            {
                return _isVisibleOnGui;
            }
            set
            {
                if (value != _isVisibleOnGui)
                {
                    _isVisibleOnGui = value;
                    CallOnMessageVisibilityOnGuiChanged();
                }
            }
        }

        [DataMember]
        public bool IsHighlighted { get; set; }

        /// <summary>
        /// Not a data member, so it is not kept across serialisation.
        /// </summary>
        public bool IsTrial;

        public event EventHandler OnMessageVisibilityOnGuiChanged;

        public event EventHandler OnMessageDisplayable;

        public event EventHandler OnMessageIgnore;

        /// <summary>
        /// Static, so every subscriber hears the highlight change of any message and has to check
        /// the sender.
        /// </summary>
        public static event EventHandler OnMessageHighlightChanged;

        public OzWallSmsMessage()
        {
            // _ignore is already false here, so this assignment raises no event.
            Ignore = false;
            delayCountdown();
        }

        private void delayCountdown()
        {
            long delaySecond = OzAppSMSWall.SMSWallConfig.ModerationConfig.ModerationDelay;
            // Seconds are converted to ticks: a delay of 30 gives 30 × 10,000,000 ticks, which is
            // a 30-second countdown.
            Countdown = new OzCounter(new TimeSpan(delaySecond * TimeSpan.TicksPerSecond));
            Countdown.OnTimeElapsed += Countdown_OnTimeElapsed;
            InsertDate = OzDateTime.Now;
        }

        public override void OnDeserializedByOzF2()
        {
            base.OnDeserializedByOzF2();
            if (Countdown == null)
            {
                return;
            }
            // A loaded message is treated as already moderated: its countdown is zeroed and it is
            // made visible, unless both already hold.
            if (Countdown.Value == default(TimeSpan) && IsVisibleOnGui)
            {
                return;
            }

            Countdown.Value = default(TimeSpan);
            IsVisibleOnGui = true;
        }

        private void Countdown_OnTimeElapsed(object sender, EventArgs e)
        {
            if (!Ignore)
            {
                CallOnMessageDisplay();
            }
        }

        private void CallOnMessageIgnore()
        {
            OnMessageIgnore.Raise(
                this,
                EventArgs.Empty,
                delegate(Exception exp)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, exp, "Error occured while executing OnMessageIgnore event. Reason: ");
                });
        }

        private void CallOnMessageVisibilityOnGuiChanged()
        {
            OnMessageVisibilityOnGuiChanged.Raise(this, EventArgs.Empty);
        }

        private void CallOnMessageDisplay()
        {
            OnMessageDisplayable.Raise(this, EventArgs.Empty);
        }

        internal void CallOnMessageHighlightChanged()
        {
            OnMessageHighlightChanged.Raise(this, EventArgs.Empty);
        }

        protected override OzGPC GetDescriptionGPC()
        {
            return new OzGPC_Label(string.Empty);
        }
    }
}
