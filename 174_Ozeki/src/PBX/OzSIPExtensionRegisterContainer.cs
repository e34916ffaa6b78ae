/*
 * Keeps the single in-process table of SIP extension registrations, with lookups by identity and
 * by remote transport endpoint. Registrations live in the base item manager, keyed by each
 * registration's ID. A separate dictionary maps each TransportInfo to the extensions registered
 * from that endpoint. Adding and removing update both stores together under one static lock. The
 * instance is created lazily through CreateInstance, which the PBX dependency graph can also call
 * once RegisterConstructorInDependencyGraph has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using System.Linq.Expressions;
using Ozeki.VoIP;
using System.Collections;
using Ozeki.Network;

namespace Ozeki.PBX
{
    public class OzSIPExtensionRegisterContainer : OzItemManager<OzSipRegistration>, ISIPExtensionRegisterContainer, IBindingsContainer
    {
        private Dictionary<SIPClientID, ISIPExtension> _extensions;
        /// <summary>
        /// Maps a remote endpoint to every extension registered from it. A key is removed as soon
        /// as its list becomes empty.
        /// </summary>
        private Dictionary<TransportInfo, List<ISIPExtension>> _extensionsByEndpoint;

        private OzSIPExtensionRegisterContainer() 
        {
            _extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
        }

        /// <summary>
        /// The lock is static, so the same lock guards both singleton creation and every container
        /// operation.
        /// </summary>
        private static readonly object _sync = new object();

        private static OzSIPExtensionRegisterContainer _instance;

        public bool TryAddExtension(SIPClientID key, ISIPExtension client)
        {
            lock (_sync)
            {
                OzSipRegistration registration = new OzSipRegistration() { Extension = client };
                // A registration with the same ID, taken from the client identity's request URI,
                // is replaced. The old one leaves both the manager and the endpoint index before
                // the new one is added.
                if (this.ContainsKey(registration.ID))
                {
                    ISIPExtension replaced = this[registration.ID].Extension;
                    this.Remove(registration.ID, true);
                    this.RemoveExtensionByRemoteEndpoint(replaced.ClientID.TransportInfo, replaced);
                }
                this.Add(registration);
                // The replaced registration's endpoint entry was removed above, so the endpoint
                // index holds the client once.
                this.AddExtensionByRemoteEndpoint(key.TransportInfo, client);
                // Always returns true, and a replacement is not reported as a failure.
                return true;
            }
        }

        public bool TryRemoveExtension(SIPClientID key)
        {
            lock (_sync)
            {
                string contentID = key.Identity.ToString();
                // Returns false when no registration has this key or when the manager refuses the
                // removal. The endpoint index is only touched after a successful removal.
                if (ContainsKey(contentID) == false)
                {
                    return false;
                }
                ISIPExtension client = this[contentID].Extension;
                if (this.Remove(contentID, true) == false)
                {
                    return false;
                }

                this.RemoveExtensionByRemoteEndpoint(key.TransportInfo, client);

                // After the main registration is gone, any further registrations whose client ID
                // equals the key are removed as well.
                List<OzSipRegistration> items = this.Select().Where(x => x.Extension.ClientID == key).Query();
                this.Remove(items, true);
                return true;
            }
        }

        public bool Contains(SIPClientID key)
        {
            lock (_sync)
            {
                string contentID = key.Identity.ToString();
                return this.ContainsKey(contentID);
            }
        }

        public ISIPExtension GetExtension(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                // Returns null both when nothing is registered from the endpoint and when several
                // extensions share it.
                return this.GetExtensionByRemoteEndPoint(transportInfo);
            }
        }

        /// <summary>
        /// Gets SIP extension by its unique ID
        /// </summary>
        /// <param name="key">unique identifier of SIP extension</param>
        /// <param name="tryRemoteFirst">If the remote endpoint matches with an extension endpoint that extension is returned</param>
        /// <returns>SIP extension refreted by key</returns>
        public ISIPExtension GetExtension(SIPClientID key, bool tryRemoteFirst = true)
        {
            lock (_sync)
            {
                // With tryRemoteFirst, a unique match on the endpoint wins over the identity. A
                // null endpoint result, including the shared-endpoint case, falls back to the
                // identity lookup.
                if (tryRemoteFirst)
                {
                    ISIPExtension client = this.GetExtensionByRemoteEndPoint(key.TransportInfo);
                    if (client != null)
                    {
                        return client;
                    }
                }
                string contentID = key.Identity.ToString();
                if (this.ContainsKey(contentID) == false)
                {
                    return null;
                }
                return this[contentID].Extension;
            }
        }

        public ICollection<ISIPExtension> GetAllExtensions()
        {
            lock (_sync)
            {
                List<ISIPExtension> extensions = new List<ISIPExtension>();
                // Copies the extensions into a new list, so the caller can iterate it after the
                // lock is released.
                foreach(OzSipRegistration registration in this.Select().Query()) {
                    ISIPExtension extension = registration.Extension;
                    extensions.Add(extension);
                }
                return extensions;
            }
        }

        /// <summary>
        /// Gets extension or extensions from register intity
        /// </summary>
        /// <param name="user">User part of extension</param>
        /// <returns>Returns collection of extensions. If the collection is empty there are no extensions with such user in the register.</returns>
        public IEnumerable<ISIPExtension> GetExtensions(SIPAddress user)
        {
            lock (_sync)
            {
                List<ISIPExtension> extensions = new List<ISIPExtension>();
                // A linear scan compares the given address with each extension's
                // InstanceInfo.Identity, so several bindings of one user all match.
                foreach (OzSipRegistration registration in this.Select().Query())
                {
                    ISIPExtension extension = registration.Extension;
                    SIPAddress identitiy = extension.InstanceInfo.Identity;
                    if (user.Equals(identitiy))
                    {
                        extensions.Add(extension);
                    }
                }
                return extensions;
            }
        }

        public IEnumerable<ISIPExtension> GetExtensions(TransportInfo transportInfo)
        {
            lock (_sync)
            {
                List<ISIPExtension> extensions;
                // When the endpoint is found, the list returned is the index's own list, so it
                // reflects later adds and removals. Otherwise a fresh empty list is returned.
                _extensionsByEndpoint.TryGetValue(transportInfo, out extensions);

                if (extensions == null)
                {
                    extensions = new List<ISIPExtension>();
                }
                return extensions;
            }
        }

        private bool AddExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (this._extensionsByEndpoint.ContainsKey(transportInfo))
            {
                // Duplicates are not checked, so the same client added twice appears twice in the
                // list.
                this._extensionsByEndpoint[transportInfo].Add(client);
            }
            else
            {
                List<ISIPExtension> extensions = new List<ISIPExtension>() { client };
                this._extensionsByEndpoint.Add(transportInfo, extensions);
            }
            return true;
        }

        private ISIPExtension GetExtensionByRemoteEndPoint(TransportInfo transportInfo)
        {
            if (false == this._extensionsByEndpoint.ContainsKey(transportInfo))
            {
                return null;
            }
            // Two or more extensions on one endpoint make the endpoint ambiguous, so null is
            // returned and callers must match some other way.
            if (this._extensionsByEndpoint[transportInfo].Count > 1)
            {
                // we need to go through instance info
                return null;
            }
            else
            {
                return this._extensionsByEndpoint[transportInfo].FirstOrDefault();
            }
        }

        private bool RemoveExtensionByRemoteEndpoint(TransportInfo transportInfo, ISIPExtension client)
        {
            if (this._extensionsByEndpoint.ContainsKey(transportInfo) == false)
            {
                return false;
            }
            // List.Remove drops only the first matching entry, and the result is false when the
            // client was not in the list.
            bool result = this._extensionsByEndpoint[transportInfo].Remove(client);
            // Dropping the empty list keeps ContainsKey accurate for GetExtensionByRemoteEndPoint.
            if (this._extensionsByEndpoint[transportInfo].Count == 0)
            {
                // no clients
                this._extensionsByEndpoint.Remove(transportInfo);
            }
            return result;
            
        }

        public int GetBindingsCount(SIPAddress identity)
        {
            lock (_sync)
            {
                // GetExtensions takes the same lock again. Monitor locks are re-entrant, so the
                // nested lock on this thread does not block.
                return this.GetExtensions(identity).Count();
            }
        }

        public IEnumerable<ISIPExtension> GetBindings(SIPAddress identity)
        {
            return this.GetExtensions(identity).Cast<ISIPExtension>();
        }

        /// <summary>
        /// Removes all clients
        /// </summary>
        public void ClearExtensionRegistrations()
        {
            lock (_sync)
            {
                // Both stores are reset together, so the endpoint index keeps no extensions that
                // the manager no longer holds.
                base.Clear();
                _extensionsByEndpoint = new Dictionary<TransportInfo, List<ISIPExtension>>();
            }
        }


        public static OzSIPExtensionRegisterContainer Instance
        {
            get
            {
                // The field is checked first without the lock. CreateInstance checks again under
                // the lock, so concurrent first calls still get one instance.
                if (_instance != null)
                {
                    return _instance;
                }
                else
                {
                    return CreateInstance();
                }
            }
        }

        public static void RegisterConstructorInDependencyGraph()
        {
            // Hands this factory to the dependency graph, so the PBX core builds the container
            // through CreateInstance.
            Ozeki.VoIP.PBXDependencyGraph.SIPExtensionRegisterContainerConstructor = CreateInstance;
        }

        public static OzSIPExtensionRegisterContainer CreateInstance()
        {
            lock (_sync)
            {
                if (_instance != null)
                {
                    return _instance;
                }
                _instance = new OzSIPExtensionRegisterContainer();
                return _instance;
            }
        }

    }
}
