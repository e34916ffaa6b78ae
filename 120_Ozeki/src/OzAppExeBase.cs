/*
 * Gives an app the outgoing side of messaging. Send wraps a text in a new envelope, SendMessage
 * resubmits a copy of a caller's message, and Subscribe and Unsubscribe send control messages to a
 * named connection. Both send methods turn off delivery and submit reports, queue the submission
 * as a background job and return the message ID before the message is submitted. Submission goes
 * through Msg.Out while holding submitLock, which is created at init or on first send.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ozeki
{
    [OzA_NiceTypeName("AppExeBase", Plural = "App exes")]
    [DataContract(Name = "OzAppExeBase", Namespace = "Ozeki")]
    public class OzAppExeBase : OzApp
    {
        /// <summary>
        /// Serialises the hand-over to Msg.Out; Send and SendMessage also hold it while building
        /// and queueing a message.
        /// </summary>
        private object submitLock;

        private Dictionary<string, OzRoutingRule> subscriptions;

        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            subscriptions = new Dictionary<string, OzRoutingRule>();
            submitLock = new object();
        }

        public string Send(string connection, string message, Dictionary<string, string> tags = null)
        {
            if (submitLock == null)
            {
                submitLock = new object();
            }

            lock (submitLock)
            {
                OzMessage msg = CreateEnvelope(connection, message, tags);
                msg.IsDeliveryReportRequested = false;
                msg.IsSubmitReportRequested = false;

                OzFeatureBackground.Instance.Run("OzAppExeBase/Send", OzJobClass.CPU_Sync, () => 
                {
                    Submit(msg);
                });

                return msg.ID;
            }
        }

        public string SendMessage(OzMessage msg)
        {
            if (submitLock == null)
            {
                submitLock = new object();
            }

            lock (submitLock)
            {
                msg.IsDeliveryReportRequested = false;
                msg.IsSubmitReportRequested = false;

                OzFeatureBackground.Instance.Run("OzAppExeBase/SendMessage", OzJobClass.CPU_Sync, () =>
                {
                    SubmitMsg(msg);
                });

                return msg.ID;
            }
        }

        private void Submit(OzMessage msg)
        {
            lock (submitLock)
            {
                Msg.Out(msg);
            }
        }

        private void SubmitMsg(OzMessage msg)
        {
            // The resubmitted message is built from this app's ID plus the original's addresses,
            // connection and text, and then gets a copy of the original's tags. The caller's
            // object itself is not passed to Msg.Out.
            OzMessage acopy = new OzMessage(ID, msg.FromAddress, msg.ToConnection, msg.ToAddress, msg.Text);

            Dictionary<string, string> tags = msg.Tags.GetTagsCopy();
            copyTags(acopy, tags);
            
            lock (submitLock)
            {
                Msg.Out(acopy);
            }
        }

        /// <summary>
        /// Example: Send("c1", "hi", {"To": "a2"}) addresses the envelope to connection "c1" with
        /// ToAddress "a2". Without tags both are "c1" and FromAddress is this app's ID. The To and
        /// From tags are also copied into the message's tags.
        /// </summary>
        private OzMessage CreateEnvelope(string connection, string message, Dictionary<string, string> tags = null)
        {
            OzMessage env = new OzMessage();
            env.Text = message;
            env.FromAddress = ID;
            env.ToAddress = connection;
            env.ToConnection = connection;
            updateToAddress(env, tags);
            updateFromAddress(env, tags);
            copyTags(env, tags);

            return env;
        }

        private void updateToAddress(OzMessage env, Dictionary<string, string> tags)
        {
            if (tags == null)
            {
                return;
            }

            if (tags.ContainsKey("To"))
            {
                env.ToAddress = tags["To"];
            }
        }

        private void updateFromAddress(OzMessage env, Dictionary<string, string> tags)
        {
            if (tags == null)
            {
                return;
            }

            if (tags.ContainsKey("From"))
            {
                env.FromAddress = tags["From"];
            }
        }

        private void copyTags(OzMessage env, Dictionary<string, string> tags)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var keyValuePair in tags)
            {
                env.Tags.AddTag(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Turns a connection string into a control message sent from this app on this station. An
        /// empty domain becomes "localhost", an empty address becomes the resulting connection
        /// name, and an empty station becomes the local station. For example, if parsing yields
        /// only the user name "sms", the target is "sms@localhost" on the local station.
        /// </summary>
        private OzMessage createMessage(string connection)
        {
            string username;
            string domain;
            string station;
            string address;
            bool isDomainUsed;

            CyneTraStrings.GetUsernameAndDomainAndStationAndAddress(connection, out username, out domain, out station, out address, out isDomainUsed);

            OzMessage env = new OzMessage();
            env.FromConnection = ID;
            env.FromAddress = ID;
            env.FromStation = OzFeatureMyComputer.StationID;

            // Without a user name there is no target: the error is logged and null is returned, so
            // Subscribe and Unsubscribe send nothing.
            if (string.IsNullOrEmpty(username))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot subscribe to empty connection name");
                return null; ;
            }

            if (string.IsNullOrEmpty(domain))
            {
                domain = "localhost";
            }
            env.ToConnection = username + "@" + domain;

            if (string.IsNullOrEmpty(address))
            {
                address = env.ToConnection;
            }
            env.ToAddress = address;

            if (string.IsNullOrEmpty(station))
            {
                station = OzFeatureMyComputer.StationID;
            }
            env.ToStation = station;

            return env;
        }

        public void Subscribe(string connection)
        {
            OzMessage env = createMessage(connection);
            if (env == null)
            {
                return;
            }

            env.Text = "subscribe";
            Msg.Out(env);
        }

        public void Unsubscribe(string connection)
        {
            OzMessage env = createMessage(connection);
            if (env == null)
            {
                return;
            }
            env.Text = "unsubscribe";
            Msg.Out(env);
        }
    }
}
