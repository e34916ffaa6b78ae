/*
 * A SIP client user agent that wires together transport, registration, OPTIONS, instant messaging,
 * subscription and keep-alive managers. The managers share one argument object holding the
 * sequencer, logger, container and lock. The constructor builds them in dependency order:
 * transport first, then the register manager that keep-alive needs. Register, options and IM are
 * also published as receivers in the client's own container. Incoming requests are claimed through
 * Recognize, and Close tears the parts down.
 */
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;
using System.Collections.Generic;
using System.Net;

namespace Ozeki.VoIP
{
    public class SIPUAC : UserAgentInstance, ISIPUAC
    {
        SIPUAManagerBaseArgs _parameters;
        public ITransportManager Transport { get; private set; }
        public IRegisterManager Register { get; private set; }
        public IOptionsManager Options { get; private set; }
        public IInstantMessageManager InstantMessaging { get; private set; }
        public IKeepAliveManager KeepAliveManager { get; private set; }
        public ISIPClientConfiguration Config { get; private set; }
        public ISourceIdentifier SourceIdentifier { get; set; }
        public ISubscribeManager Subscribe { get; private set; }

        public SIPUAC(SIPUACInstanceInfo instanceInfo, SIPClientNetworkInfo networkInfo, PhoneLineConfiguration config, DependencyContainer container)
            : base(instanceInfo, config)
        {
            Config = config;
            SourceIdentifier = new DefaultSourceIdentifier();

            var p = new SIPUAManagerBaseArgs(this, this.CSequencer, this.Logger, container);
            _parameters = p;
            Transport = new TransportManager(p, networkInfo, config);

            //Register
            if (config.SIPAccount.RegistrationRequired)
            {
                // Accounts that do not need registration get NoRegisterManager, so Register is
                // never null and the event hookup below always works.
                Register = new RegisterManager(p, config, Transport);
            }
            else
            {
                Register = new NoRegisterManager(p, Transport);
            }
            // A connection error reported by registration drops the transport; Close detaches this
            // handler before closing Register.
            Register.RegStateChanged += Register_RegStateChanged;
            OwnContainer.AddDependency<IRegisterReceiver>(() => { return Register; }, true);

            //Options
            Options = new OptionsManager(p);
            OwnContainer.AddDependency<IOptionsReceiver>(() => { return Options; }, true);

            //IM
            InstantMessaging = new InstantMessageManager(p);
            OwnContainer.AddDependency<IInstantMessageReceiver>(() => { return InstantMessaging; }, true);

            //Subscribe
            Subscribe = new SubscribeManager(p);

            //KeepAlive
            KeepAliveManager = new KeepAliveManager(p, config, Register, Options);

            //Log SIP account parameters
            LogManager.LogWithCode(
                Logger, 70037,
                config.TransportType, config.ExpirationTime, config.NatConfig.TraversalMethodType,
                config.NatConfig.AutoDetect,
                config.KeepAliveMode, config.KeepAliveInterval);
        }

        void Register_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            // Only ConnectionError removes the transport; other registration failures leave it in
            // place.
            if (e.Error == RegError.ConnectionError)
            {
                Transport.Remove();
            }
        }

        public override bool Recognize(Request req)
        {
            // Decides under the lock shared with the managers built from the same arguments.
            lock (_parameters.Sync)
            {
                if (!this.InstanceInfo.IsActive)
                {
                    return false;
                }
                // With no identifier set, the client claims no requests.
                if (this.SourceIdentifier == null)
                {
                    return false;
                }
                SIPRequestInfo reqInfo = ExSIPRequestInfo.FromRequest(req);
                return this.SourceIdentifier.Identify(InstanceInfo, reqInfo);
            }
        }

        public override SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            if (dialInfo.SIPDialed != null)
            {
                return dialInfo.SIPDialed;
            }
            // Without a full SIP address, the request URI is built from the dialed string and the
            // client's own identity address.
            return new SIPAddress(dialInfo.Dialed, InstanceInfo.Identity.Address);
        }

        /// <summary>
        /// Transport closes first, and the handler is detached before Register closes so its final
        /// state changes no longer reach Register_RegStateChanged; the base class closes last.
        /// </summary>
        public override void Close()
        {
            Transport.Close();
            Register.RegStateChanged -= Register_RegStateChanged;
            Register.Close();
            KeepAliveManager.Close();
            LogManager.LogWithCode(Logger, 70038);
            base.Close();
        }
    }
}
