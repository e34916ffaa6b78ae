/*
 * Models a human chat participant paired with a host participant whose name is the human's
 * NameAtDomain plus ".Host". Host_AsFriend and Host each resolve that host once and cache it: the
 * friend through the client friend manager, and the host participant through the owning manager,
 * matched on the same Address.
 */
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.P2P;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat human")]
    [OzA_Description("Chat participant human")]
    [OzA_Icon("OzIcon_business_and_people/salesman.svg")]
    [DataContract(Name = "OzChatParticipantHuman", Namespace = "Ozeki")]
    public class OzChatParticipantHuman : OzChatParticipant
    {
        OzFriend _hostAsFriend;

        public string HostNameAtDomain
        {
            get { return NameAtDomain + ".Host"; }
        }

        public OzFriend Host_AsFriend
        {
            get
            {
                if (_hostAsFriend != null)
                    return _hostAsFriend;
                var friend = new OzFriend(HostNameAtDomain);
                var hostFriend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(friend);
                _hostAsFriend = hostFriend;
                return hostFriend;
            }
        }

        OzChatParticipantHost _host;

        public OzChatParticipantHost Host
        {
            get
            {
                // A null lookup result is not cached, so each read repeats the search until a host
                // with that name and address exists. The setter can assign one directly.
                if (_host != null)
                    return _host;
                var participant = Manager.FindParticipant<OzChatParticipantHost>(HostNameAtDomain, Address);
                _host = participant;
                return participant;
            }
            set
            {
                _host = value;
            }
        }
    }
}
