/*
 * Keeps the persistent store of chat participants, saved under
 * AppData/Business/Chat/Participants/<name> with MD5 file names enabled. Lookups match on exact
 * NameAtDomain and Address and, where a type is given, on that type or any subclass; the first
 * match is returned. Hosts are stored under the customer's name plus ".Host" and record the
 * customer's name and address. A host is started when it is added, and StartHosts starts every
 * stored host.
 */
using System;
using System.Linq;
using Ozeki.Base;
using Ozeki.P2P;

namespace Ozeki
{
    public class OzChatParticipantManager : OzItemManager<OzChatParticipant>
    {
        public const string HostPostfix = ".Host";

        /// <summary>
        /// Only a newly created host gets the client name and address and is saved again; an
        /// existing match is returned unchanged. t must be OzChatParticipantHost or a subclass, or
        /// the cast throws.
        /// </summary>
        public OzChatParticipantHost FindOrCreate_Host(Type t, string supportedCustomer_NameAndDomain, string supportedCustomer_address)
        {
            bool created;
            var host = (OzChatParticipantHost)FindOrCreate_Participant(t, supportedCustomer_NameAndDomain + HostPostfix, supportedCustomer_address, out created);
            if (created)
            {
                host.Client_NameAtDomain = supportedCustomer_NameAndDomain;
                host.Client_Address = supportedCustomer_address;

                UpdateItem(host);
            }

            return host;
        }

        public OzChatParticipant FindOrCreate_Participant(Type t, string nameAtDomain, string address, out bool created)
        {
            // Matching includes subclasses of t, so asking for the base participant type can
            // return a host or human with the same name and address.
            var items = Select().Where(x => t.IsAssignableFrom(x.GetType()) && x.NameAtDomain == nameAtDomain && x.Address == address).Query();
            if (items.Count > 0)
            {
                created = false;
                return items[0];
            }
            else
            {
                OzLogger.Log(M.LogSource, LogLevel.Normal, "Creating chat participiant " + nameAtDomain);
                // t needs a public parameterless constructor for Activator.CreateInstance, and the
                // result must be an OzChatParticipant for the cast.
                var chatParticipiant = (OzChatParticipant)Activator.CreateInstance(t);
                chatParticipiant.NameAtDomain = nameAtDomain;
                chatParticipiant.Address = address;
                base.Add(chatParticipiant);
                created = true;
                return chatParticipiant;
            }
        }

        public T FindOrCreate_Participant<T>(string nameAtDomain, string address, out bool created) where T : OzChatParticipant
        {
            return (T)FindOrCreate_Participant(typeof(T), nameAtDomain, address, out created);
        }

        /// <summary>
        /// Returns null when no item of type T (or a subclass) matches both name and address.
        /// </summary>
        public T FindParticipant<T>(string nameAtDomain, string fromAddress) where T : OzChatParticipant
        {
            var items = Select().Where(x => typeof(T).IsAssignableFrom(x.GetType()) && x.NameAtDomain == nameAtDomain && x.Address == fromAddress).Query();
            if (items.Count > 0)
            {
                return (T)items[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores type, so whichever matching item comes first is returned, host or not.
        /// </summary>
        public OzChatParticipant FindParticipant(string nameAtDomain, string fromAddress)
        {
            var items = Select().Where(x => x.NameAtDomain == nameAtDomain && x.Address == fromAddress).Query();
            if (items.Count > 0)
            {
                return items[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every participant with that name regardless of address or type, or an empty
        /// array when none match.
        /// </summary>
        public OzChatParticipant[] FindParticipant(string nameAtDomain)
        {
            var items = Select().Where(x => x.NameAtDomain == nameAtDomain).Query();
            if (items.Count > 0)
            {
                return items.ToArray();
            }
            else
            {
                return new OzChatParticipant[] { };
            }
        }

        /// <summary>
        /// Appends HostPostfix itself, so callers pass the customer's name, not the host's.
        /// </summary>
        public void Remove_Host(string nameAtDomain, string fromAddress)
        {
            var items = Select().Where(x => x.NameAtDomain == nameAtDomain + HostPostfix && x.Address == fromAddress).Query();
            if (items.Count > 0)
            {
                Remove(items, true);
            }
        }

        public void Remove_Participant(string nameAtDomain, string fromAddress)
        {
            var items = Select().Where(x => x.NameAtDomain == nameAtDomain && x.Address == fromAddress).Query();
            if (items.Count > 0)
            {
                Remove(items, true);
            }
        }

        /// <summary>
        /// The manager's Name is made file-name safe, but the raw name is used as the folder
        /// segment of the persistence path.
        /// </summary>
        public OzChatParticipantManager(string name)
        {
            Name = CyneTraStrings.ToFileName(name);
            var persCfg = CreatePersistanceFileConfig(new[] { "AppData", "Business", "Chat", "Participants", name, "participant_" });
            persCfg.Md5FileNames = true;
            MakePersistent(persCfg);
        }

        public void StartHosts()
        {
            // Type check only: a host is started whatever its name or address.
            var items = Select().Where(x => x is OzChatParticipantHost).Query();
            foreach (var host in items)
            {
                ((OzChatParticipantHost)host).StartHost();
            }
        }

        /// <summary>
        /// Starts a host as soon as it is added, before the base handler runs.
        /// </summary>
        protected override void CallOnItemAdded(OzChatParticipant item)
        {
            if (item is OzChatParticipantHost)
            {
                ((OzChatParticipantHost)item).StartHost();
            }
            base.CallOnItemAdded(item);
        }
    }
}
