/*
 * Defines the HTTP API user account: its login name, its password and API key, the webhook events
 * it raises as its messages move, and its link to the GUI web server's API filter. Username is a
 * view over NameAtDomain, which stores the full name with its domain. Password and the API key
 * live in powers that CreatePowers adds, so the password property has to cope with those powers
 * not existing yet. Both messages the user receives and status changes of messages it sent go
 * through publishWebhookEvent. That method builds one dispatcher on first use, and SafeDispose
 * disposes it.
 */
using System.Runtime.Serialization;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    /// <summary>
    /// An HTTP API user: clients send and receive messages in its name through the HTTP API (v1
    /// /api and v2 /api/v2/...), logging in with its username and password or its API key. In the
    /// "GUI web server (filter)" mode it puts the API filter on the GUI web server.
    /// </summary>
    [OzA_NiceTypeName("HTTP user")]
    [OzA_Description(Description =
        "This is an HTTP API user account. " +
        "Clients can send and receive SMS messages in the name of this user through the HTTP API.",
        DescriptionTitle = "Network users", Order = 3)]
    [OzA_FormHeader(DescriptionTitle = "HTTP user",
        DescriptionLabel = "Please provide the configuration settings for the HTTP API user account.")]
    [DataContract(Name = "OzC_HttpUser", Namespace = "Ozeki")]
    public class OzC_HttpUser : OzC_ServiceUser, IOzSMSApplication
    {
        //IMPL/ OzC ///////////////////////////////////////////////////////////

        public OzConf_C_HttpUser ConfigOfImpl => Config as OzConf_C_HttpUser;

        protected override void CreateDefaultConfig()
        {
            // Gives the user its own config type. ConfigOfImpl casts Config back to it and is null
            // if Config holds another type.
            Config = new OzConf_C_HttpUser();
        }

        public override OzConnectionMode ConnectionMode => OzConnectionMode.Internal;

        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_ConnectionNameDuplication))]
        [OzA_Form("NameAtDomain", Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get => base.NameAtDomain;
            set
            {
                // Username is derived from this value, so a change here is also reported as a
                // Username change for bound forms and lists.
                base.NameAtDomain = value;
                CallOnPropertyChanged(nameof(Username));
            }
        }

        [OzA_List("Username", Order = -1)]
        [OzA_Form("Username", Label = @"Username",
            Description = "Please provide a username and a password for the user. HTTP API clients log in with them.",
            TabPage = "General", GroupBox = @"Login information", Order = 0)]
        [OzA_Details_ControlTable("Username", Section = "Connection")]
        public string Username
        {
            // No separate field backs the user name; it is always taken from NameAtDomain by
            // CyneTraStrings.GetUsername.
            get => CyneTraStrings.GetUsername(NameAtDomain);
            set
            {
                // A null or empty name is ignored and the current name is kept.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // A bare name is a local user: "bob" is "bob@localhost".
                if (value.Contains("@"))
                {
                    // A value that already has a domain is stored as given, and the NameAtDomain
                    // setter raises the Username change.
                    NameAtDomain = value;
                    return;
                }

                NameAtDomain = value + @"@localhost";
                CallOnPropertyChanged(nameof(Username));
            }
        }

        [OzA_Form("Password", Label = @"Password", LabelPosition = OzA.LabelPosition.Before,
            Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = @"Login information", Order = 1)]
        public string Password
        {
            get
            {
                // Before the powers exist there is no password power to read, so an empty string
                // is returned instead of a lookup.
                if (!PowerHost.PowersCreated)
                {
                    return string.Empty;
                }

                // Returns the stored hash, not the plain text, so a form that reads this property
                // gets the hash.
                return PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
            set
            {
                if (!PowerHost.PowersCreated)
                {
                    // A password set before the powers exist first creates the password power, so
                    // the value has somewhere to go.
                    PowerHost.CreatePower<OzPowerPassword>();
                }

                // The value is passed on as entered, and storing it is left to the power.
                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        [OzA_Form("ApiKeyOptions", Type = typeof(OzGPC_ApiKeyGenerator), Label = "API key",
            LabelPosition = OzA.LabelPosition.Above, Description =
                "To turn on API key (Bearer) authentication, please generate an API key and save it somewhere safe. " +
                "<b>You will not be able to view it again after leaving this configuration page</b>.",
            TabPage = @"Advanced", GroupBox = @"API key", GroupBoxHidden = true, CSSStyle = "width: 350px;")]
        public OzC_HttpUser ApiKeyGenerator
        {
            // Returns the user itself so the key generator control can work on this account.
            // Anything the form writes back is discarded.
            get => this;
            set
            {
            }
        }

        //IMPL/ Webhooks ///////////////////////////////////////////////////////

        private OzWebhookDispatcher _webhookDispatcher;

        protected override OzProcResult In2(OzMessageDeliveryTask task)
        {
            // The base handling decides whether the incoming message is taken. Only an Accepted
            // result raises a message-received webhook event, so a rejected message raises none.
            OzProcResult result = base.In2(task);
            if (result == OzProcResult.Accepted)
            {
                publishWebhookEvent(task, OzHttpApiV2MessageMapper.CreateMessageReceivedEnvelope(task, Username, this));
            }
            return result;
        }

        /// <summary>
        /// All four outcomes of a submitted message raise a status-updated event, each built with
        /// the folder passed here.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task) => publishStatusUpdated(task, OzMessageFolder.Sent);

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task) => publishStatusUpdated(task, OzMessageFolder.NotSent);

        public override void ProcessDelivered(OzMessageDeliveryTask task) => publishStatusUpdated(task, OzMessageFolder.Sent);

        public override void ProcessUndelivered(OzMessageDeliveryTask task) => publishStatusUpdated(task, OzMessageFolder.Sent);

        private void publishStatusUpdated(OzMessageDeliveryTask task, OzMessageFolder folder)
        {
            publishWebhookEvent(task, OzHttpApiV2MessageMapper.CreateStatusUpdatedEnvelope(task, folder, Username));
        }

        /// <summary>
        /// Posts the event to the user's webhook (OzPowerApiWebhook) when it subscribes to the
        /// event's type, and a status update also to the URL its message was sent with.
        /// </summary>
        private void publishWebhookEvent(OzMessageDeliveryTask task, IOzWebhookEventEnvelope envelope)
        {
            // The webhook power is optional. Without it, webhook stays null and only a per-message
            // URL can receive the event.
            OzConf_ApiWebhook webhook = PowerHost.GetPower<OzPowerApiWebhook>()?.Conf_ApiWebhook;
            // Only status updates look for a URL tag on the message. For a received message,
            // messageUrl stays null.
            string messageUrl = envelope.Type == OzWebhookEventTypes.MessageStatusUpdated
                ? task.Message.Tags.GetTag(OzHttpApiV2MessageMapper.WebhookUrlTagName) : null;
            // With no target at all, the method returns before any dispatcher is created.
            if (webhook == null && string.IsNullOrWhiteSpace(messageUrl))
            {
                return;
            }

            // The dispatcher is created on first use and then reused. EnsureInitialized makes
            // concurrent first calls share the one instance it stores.
            LazyInitializer.EnsureInitialized(ref _webhookDispatcher, () => new OzWebhookDispatcher(this));
            // The user's webhook gets the event only if it has a URL and its event list includes
            // this type. For example, a list holding only received-message events sends status
            // updates only to a message's own URL.
            if (webhook != null && !string.IsNullOrWhiteSpace(webhook.Url) && webhook.GetEventList().Contains(envelope.Type))
            {
                _webhookDispatcher.Enqueue(webhook.Url, webhook.Secret, envelope);
            }
            if (!string.IsNullOrWhiteSpace(messageUrl))
            {
                // The per-message URL gets the event whatever the subscription list says, with the
                // user webhook's secret if there is one and null otherwise. When both targets are
                // set, one event is queued twice.
                _webhookDispatcher.Enqueue(messageUrl, webhook?.Secret, envelope);
            }
        }

        //IMPL/ OzManagedItemWithName /////////////////////////////////////////

        protected override void CreatePowers()
        {
            // Base powers come first. The password and API key powers added here back the Password
            // property and API key login.
            base.CreatePowers();

            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerPassword));
            CreatePower(typeof(OzPowerApiKey));
            CreatePower(typeof(OzPowerUninstall));
        }

        public OzC_HttpUser()
        {
        }

        public OzC_HttpUser(string name)
            : this()
        {
            Name = name;
        }

        //IMPL/ OzDisposeable /////////////////////////////////////////////////

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

            // Only a newly created user gets a random password; a loaded user keeps its stored
            // password.
            if (createAction == OzCreateAction.Created)
            {
                // A new user gets a random password until one is given.
                Password = CyneTraStrings.RandomString();
            }

            // In the GUI filter mode the user's API is answered on the GUI web server.
            if (ConfigOfImpl != null && ConfigOfImpl.HttpServerMode == OzHttpServerMode.GuiWebServer)
            {
                // SafeDispose undoes this registration.
                OzHttpRequestFilterApi_Gui.Instance.RegisterUser(this);
            }
        }

        protected override void SafeDispose()
        {
            // The filter singleton is touched only if it is already initialized, so disposing a
            // user never sets it up.
            if (OzHttpRequestFilterApi_Gui.IsInitialized)
            {
                OzHttpRequestFilterApi_Gui.Instance.UnregisterUser(this);
            }
            // The dispatcher exists only if an event was ever published, hence the null check. It
            // is disposed before the base teardown.
            _webhookDispatcher?.Dispose();
            base.SafeDispose();
        }
    }
}
