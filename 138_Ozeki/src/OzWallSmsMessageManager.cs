/*
 * Holds the wall's incoming messages in a persistent, single-instance item manager registered as
 * the default manager for the message type. AddMessage takes each new message through ignore-list
 * matching, address-book collection and the trial limitation before storing it. It also subscribes
 * to the message's own events. The manager then relays a message's ignore or display-ready event
 * through OnIgnoreMessage or OnDisplayMessage, logging any handler exception.
 */
using System;
using System.Linq;
using System.Net;

namespace Ozeki
{
    public class OzWallSmsMessageManager : OzItemManager<OzWallSmsMessage>
    {
        private OzLimitationChangeMessage _limitation;

        private void createLimitation()
        {
            _limitation = new OzLimitationChangeMessage();
        }

        /// <summary>
        /// An activated license always passes. Otherwise, a limitation whose DefaultValue parses to
        /// 0 turns the message into the trial notice with sender "TRIAL" and returns false, so
        /// AddMessage does not store it. Any other value passes.
        /// </summary>
        private bool CheckLimitation(OzWallSmsMessage sms)
        {
            if (OzLicenseCodeManager.Instance.GetLicenseState(OzAppSMSWall.Instance.ProductCode) == OzLicenseState.Activated)
            {
                return true;
            }

            if (_limitation != null && int.Parse(_limitation.DefaultValue) == 0)
            {
                sms.From = "TRIAL";
                sms.MessageText = "You are using Ozeki SMS Wall trial version. Visit <a href='http://www.vendor.example'>www.vendor.example</a> to purchase a license.";
                sms.IsTrial = true;
                return false;
            }

            return true;
        }

        public event EventHandler<OzEventArgs<OzWallSmsMessage>> OnIgnoreMessage;
        private void CallOnIgnoreMessage(OzWallSmsMessage sms)
        {
            OnIgnoreMessage.Raise(
                this,
                new OzEventArgs<OzWallSmsMessage>(sms),
                delegate(Exception exp)
                {
                    OzLoggerAdvanced.LogException(LogSource, exp, "Error occured while executing OnIgnoreMessage event. Reason: ");
                });
        }

        public event EventHandler<OzEventArgs<OzWallSmsMessage>> OnDisplayMessage;
        private void CallOnDisplayMessage(OzWallSmsMessage sms)
        {
            OnDisplayMessage.Raise(
                this,
                new OzEventArgs<OzWallSmsMessage>(sms),
                delegate(Exception exp)
                {
                    OzLoggerAdvanced.LogException(LogSource, exp, "Error occured while executing OnDisplayMessage event. Reason: ");
                });
        }

        private static readonly object sync = new object();
        private static OzWallSmsMessageManager _instance;
        private OzConf_SMSWallGeneral _config;

        public static OzWallSmsMessageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzWallSmsMessageManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzWallSmsMessageManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzWallSmsMessage), this, true);

            createLimitation();

            _config = OzAppSMSWall.SMSWallConfig;

            this.LogSource = OzAppSMSWall.Instance.LogSource;

            MakePersistent(OzAppSMSWall.Instance);
        }

        public void AddMessage(OzWallSmsMessage sms)
        {
            sms.MessageText = CyneTraStrings.HtmlTagSafe(sms.MessageText);

            // Handlers are attached before Ignore is set below, so an ignored sender's message
            // raises OnMessageIgnore at once and reaches OnIgnoreMessage subscribers.
            sms.OnMessageDisplayable += Sms_OnMessageDisplayable;
            sms.OnMessageIgnore += Sms_OnMessageIgnore;

            if (OzIgnoreListManager.Instance.Contains(sms.From))
            {
                sms.Ignore = true;
                OzLogger.Log(LogSource, LogLevel.Information, "Message ignored from " + sms.From);
            }

            // This runs even when the limitation later rejects the message.
            CollectPhoneNumber(sms);

            if (CheckLimitation(sms))
            {
                Add(sms);
            }

            // Logged on every call, including for ignored and rejected messages.
            OzLogger.Log(LogSource, LogLevel.Information, "Message get from " + sms.From);
        }

        private void Sms_OnMessageIgnore(object sender, EventArgs e)
        {
            OzWallSmsMessage sms = sender as OzWallSmsMessage;
            // Both handlers are detached, so neither a later un-ignore nor the countdown expiring
            // relays this message as displayable.
            sms.OnMessageDisplayable -= Sms_OnMessageDisplayable;
            sms.OnMessageIgnore -= Sms_OnMessageIgnore;

            OzLogger.Log(LogSource, LogLevel.Information, "The '" + sms.MessageText + "' message is ignored");
            CallOnIgnoreMessage(sms);
        }

        private void CollectPhoneNumber(OzWallSmsMessage sms)
        {
            OzConf_SMSWallGeneral config = OzAppSMSWall.SMSWallConfig;

            if (config.ModerationConfig.AddressBook == null)
            {
                return;
            }            

            // Senders that look like a host name or an address are skipped: anything containing a
            // dot or "localhost", or anything IPAddress.TryParse accepts, such as "::1", which has
            // no dot.
            if (sms.From.Contains(".") || sms.From.Contains("localhost") || IPAddress.TryParse(sms.From, out _))
            {
                return;
            }

            // An exact match on PhoneNumber, so "+100200" is added only once even if it sends many
            // messages.
            if (config.ModerationConfig.AddressBook.FirstOrDefault(x => x.PhoneNumber == sms.From) != null)
            {
                return;
            }

            OzContact contact = new OzContact();
            contact.PhoneNumber = sms.From;
            config.ModerationConfig.AddressBook.Add(contact);
        }

        private void Sms_OnMessageDisplayable(object sender, EventArgs e)
        {
            OzWallSmsMessage sms = sender as OzWallSmsMessage;
            // Only the display handler is detached, so the message can still be ignored later and
            // relayed through OnIgnoreMessage.
            sms.OnMessageDisplayable -= Sms_OnMessageDisplayable;

            CallOnDisplayMessage(sms);
        }
    }
}
