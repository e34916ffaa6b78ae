// Stand-in for the absent VoIP SDK: the registrations of the PBX saved and restored across a
// restart (the program stores them; the SDK takes and gives them back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Common;
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    [DataContract]
    public class EndpointBackupInfo
    {
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public int Port { get; set; }

        public IPEndPoint ToIPEndPoint()
        {
            IPAddress ip;
            return Address != null && IPAddress.TryParse(Address, out ip) ? new IPEndPoint(ip, Port) : null;
        }
    }

    public class TransportBackupInfo
    {
        public EndpointBackupInfo LocalEndPoint { get; set; }
        public EndpointBackupInfo RemoteEndPoint { get; set; }
        public TransportType Protocol { get; set; }
    }

    /// <summary>One registered phone as saved.</summary>
    public class SIPExtensionBackupInfo
    {
        public string ExtensionID { get; set; }
        public SIPAddress Identity { get; set; }
        public SIPAddress Contact { get; set; }
        public string AuthName { get; set; }
        public DateTime? LastRegisterDate { get; set; }
        public int Expires { get; set; }
        public string Type { get; set; }
        public string UserAgent { get; set; }
        public TransportBackupInfo Transport { get; set; }

        public SIPExtensionBackupInfo() { }

        public SIPExtensionBackupInfo(ISIPExtension extension)
        {
            var instance = extension.InstanceInfo;
            ExtensionID = extension.ExtensionID;
            Identity = instance.Identity;
            Contact = instance.Contact;
            AuthName = extension.AuthName;
            Type = extension.Type;
            UserAgent = instance.UserAgent;
            if (instance.RegInfo != null)
            {
                LastRegisterDate = instance.RegInfo.LastRegisterDate;
                Expires = instance.RegInfo.Expires;
            }
            var t = instance.Transport;
            Transport = new TransportBackupInfo
            {
                Protocol = t == null ? TransportType.Udp : t.TransportType,
                RemoteEndPoint = t == null || t.RemoteEndPoint == null ? null : new EndpointBackupInfo { Address = t.RemoteEndPoint.Address.ToString(), Port = t.RemoteEndPoint.Port },
                LocalEndPoint = t == null || t.LocalEndPoint == null ? null : new EndpointBackupInfo { Address = t.LocalEndPoint.Address.ToString(), Port = t.LocalEndPoint.Port }
            };
        }
    }

    public class SIPBackupInfo
    {
        public List<SIPExtensionBackupInfo> Extensions { get; set; }

        public SIPBackupInfo() { Extensions = new List<SIPExtensionBackupInfo>(); }
    }

    /// <summary>
    /// Takes the registered phones of the PBX for saving and puts saved ones back (those whose
    /// registration has not expired yet).
    /// </summary>
    public class SIPBackupManager
    {
        protected DependencyContainer Container { get; private set; }

        public SIPBackupManager(DependencyContainer container)
        {
            Container = container;
        }

        ISIPExtensionRegisterContainer Registrations { get { return Resolve<ISIPExtensionRegisterContainer>(); } }

        T Resolve<T>() where T : class
        {
            try { return Container.Resolve<T>(); }
            catch (InvalidOperationException) { return null; }
        }

        public SIPBackupInfo Backup()
        {
            var registrations = Registrations;
            if (registrations == null) return null;
            return new SIPBackupInfo { Extensions = registrations.GetAllExtensions().Select(e => new SIPExtensionBackupInfo(e)).ToList() };
        }

        public void Restore(SIPBackupInfo backupInfo)
        {
            var registrations = Registrations;
            if (registrations == null || backupInfo == null) return;
            foreach (var info in backupInfo.Extensions)
            {
                if (info.Transport == null || info.Transport.RemoteEndPoint == null || info.LastRegisterDate == null) continue;
                if (info.LastRegisterDate.Value.AddSeconds(info.Expires) < DateTime.Now) continue;
                var remote = info.Transport.RemoteEndPoint.ToIPEndPoint();
                if (remote == null) continue;
                var local = info.Transport.LocalEndPoint == null ? null : info.Transport.LocalEndPoint.ToIPEndPoint();
                var instance = new SIPUAInstanceInfo
                {
                    Identity = info.Identity, Contact = info.Contact, UserAgent = info.UserAgent,
                    Transport = new TransportInfo(remote, info.Transport.Protocol, local),
                    RegInfo = new RegInfo { State = RegState.RegistrationSucceeded, Expires = info.Expires, LastRegisterDate = info.LastRegisterDate }
                };
                var extension = new SIPExtension(info.ExtensionID, info.AuthName, instance);
                registrations.TryAddExtension(extension.ClientID, extension);
                // The SIP server's own binding, so calls reach the phone before it registers again.
                var core = Resolve<SIPServerCore>();
                if (core != null && info.Identity != null && info.Contact != null)
                    core.AddBinding(new SIPRegistration
                    {
                        User = info.ExtensionID, AuthName = info.AuthName, AddressOfRecord = info.Identity.ToAddrSpec(), Contact = info.Contact.ToAddrSpec(),
                        Transport = instance.Transport, Expires = info.Expires, ExpiresAt = info.LastRegisterDate.Value.ToUniversalTime().AddSeconds(info.Expires), UserAgent = info.UserAgent
                    });
            }
        }
    }
}
