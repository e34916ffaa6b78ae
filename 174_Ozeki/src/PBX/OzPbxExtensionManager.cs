using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.PBX
{
    /// <summary>
    /// A singleton instance to handle and identify all extensions associated with the PBX.
    /// </summary>
    public class OzPbxExtensionManager : IExtensionContainer
    {
        /// <summary>
        /// An instance for the singleton pattern.
        /// </summary>
        private static OzPbxExtensionManager _instance;

        /// <summary>
        /// Locker for instance.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Finds the connection with the specified phone number.
        /// </summary>
        /// <param name="phoneNumber">The phone number to search for.</param>
        /// <returns>The connection with the matching phone number, or null if no match is found.</returns>
        private OzC findExtensionC(string phoneNumber)
        {
            // Extensions that carry their own number are preferred; a VoIP telephone connection is
            // matched by its name only when no numbered extension has this ID.
            OzC result = OzConnectionManager.Instance.FirstOrDefault(x => x is IOzPbxExtensionWithNumber && ((IOzPbxExtensionWithNumber)x).ExtensionID == phoneNumber);
            if (result == null)
            {
                result = OzConnectionManager.Instance.FirstOrDefault(x => x is OzC_TelephoneVoIP && ((OzC_TelephoneVoIP)x).Name == phoneNumber);
            }
            return result;
        }

        /// <summary>
        /// Creates the next number above the highest numeric connection name.
        /// If no connection has a numeric name, 1000 is returned.
        /// </summary>
        /// <returns>Returns the next unregistered phone number.</returns>
        public static string CreateNextPhoneNumber()
        {
            int max = 0;
            foreach (OzC connection in OzConnectionManager.Instance.Select().Query())
            {
                // Names that are not plain integers, or that overflow Int32, are skipped rather
                // than failing the scan.
                if (int.TryParse(connection.Name, out int result) && result >= max)
                {
                    // The next number is one above the highest numeric name seen; the >= test lets
                    // equal names still push it up. For names "1000", "1005" and "abc" the result
                    // is "1006".
                    max = result + 1;
                }
            }

            // Zero here means no name parsed to zero or more, so negative-only or non-numeric
            // names fall back to the default start number.
            if (max == 0)
            {
                return "1000";
            }
            return max.ToString();
        }

        /// <summary>
        /// Returns the extension in the PBX that corresponds to the given user's SIP address.
        /// </summary>
        /// <param name="userName">User name in form "user@domain"</param>
        /// <returns>The corresponding extension</returns>
        public IExtensionBase GetExtension(string userName)
        {
            // Lookups share the same lock as instance creation, which serialises them with
            // GetExtensions and Contains but not with the add and remove methods.
            lock (_sync)
            {
                // Search among the registered extensions
                OzC existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered
                    && ((IOzPbxExtensionRegistered)x).InnerExtension != null 
                    && (((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == userName 
                        || ((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == userName + "@localhost")).First();

                // The result is tested for null, so an empty match is expected to give null here
                // rather than throw.
                if (existingExtension != null)
                {
                    return (IExtensionBase)existingExtension;
                }

                // Search  among the added PBX extensions
                existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IExtensionBase 
                    && (((IExtensionBase)x).ExtensionID == userName 
                    || ((IExtensionBase)x).ExtensionID == userName + "@localhost")).First();

                if (existingExtension != null)
                {
                    return (IExtensionBase)existingExtension;
                }

                return null;
            }
        }

        /// <summary>
        /// Clears every registered connection's connection in the PBX (i.e. not the Gateway Itself).
        /// </summary>
        public void Clear()
        {
            // Now, the connections, which contain the PBX extension connections, are currently being stored in the 
            // OzConnectionManager's collection. Therefore, the clearing happens in them, rather inside the manager.
            // We go through all the extension connections and clear them by setting the inner PBX-extension to null.
            foreach (OzC connection in OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered).Query())
            {
                ((IOzPbxExtensionRegistered)connection).InnerExtension = null;
            }
        }

        /// <summary>
        /// Tries to add the specified extension to the Gateway. 
        /// </summary>
        /// <param name="extension">The extension to add. Must not be null.</param>
        /// <returns>True if the extension was added, false otherwise.</returns>
        public bool TryAddExtension(IExtensionBase extension)
        {
            // Check if the extension is null
            if (extension == null) 
            {
                return false;
            }
            // Handle the special IOzPbxExtensionRegistered case
            OzC existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered && ((IOzPbxExtensionRegistered)x) == extension).First();
            if (existingExtension != null)
            {
                ((IOzPbxExtensionRegistered)existingExtension).InnerExtension = extension;
                // Once a connection is matched, connected handlers run and no later search is
                // tried, so the first matching rule decides the outcome.
                existingExtension.CallOnConnected();
                return true;
            }
            // Handle the "normal" phone number case
            existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionWithNumber && ((IOzPbxExtensionWithNumber)x).ExtensionID == extension.ExtensionID).First();
            if (existingExtension != null)
            {
                // Numbered connections that do not hold an inner extension are only signalled as
                // connected; nothing is attached to them.
                if (existingExtension is IOzPbxExtensionRegistered)
                {
                    ((IOzPbxExtensionRegistered)existingExtension).InnerExtension = extension;
                }
                existingExtension.CallOnConnected();
                return true;
            }
            // Handle the outside line as a SIP extension
            if (extension is OzVoipProviderOutsideLine)
            {
                // An outside line is attached as a SIP client to the SIP client connection with
                // the same ID instead of as an inner extension.
                existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPBXSIPClient && ((IOzPBXSIPClient)x).ExtensionID == extension.ExtensionID).First();
                if (existingExtension != null)
                {
                    // The as cast yields null when the line's SIP client is not a
                    // SIPClientExtension, and that null is stored as the inner client.
                    SIPClientExtension sipClient = ((OzVoipProviderOutsideLine)extension).SIPClient as SIPClientExtension;
                    ((IOzPBXSIPClient)existingExtension).InnerClient = sipClient;
                    existingExtension.CallOnConnected();
                    return true;
                }
            }
            // Need to ensure we do not block the Gateway from starting if the extension is null
            if (extension == null)
            {
                return false;
            }

            // This last rule matches a connection whose current inner extension has the same ID
            // and replaces it, persisting the change through UpdateItem instead of raising
            // connected handlers.
            OzC existingPbxExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered && ((IOzPbxExtensionRegistered)x).InnerExtension != null && ((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == extension.ExtensionID).First();

            if (existingPbxExtension != null)
            {
                ((IOzPbxExtensionRegistered)existingPbxExtension).InnerExtension = extension;
                OzConnectionManager.Instance.UpdateItem(existingPbxExtension);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to remove the specified extension from the Gateway.
        /// </summary>
        /// <param name="extension">The extension must be present in the Gateway.</param>
        /// <returns>True if the extension was removed, false otherwise.</returns>
        public bool TryRemoveExtension(IExtensionBase extension)
        {
            if (extension == null)
            {
                return false;
            }
            // Handle the special IOzPbxExtensionRegistered case
            OzC existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered && ((IOzPbxExtensionRegistered)x) == extension).First();

            if (existingExtension != null)
            {
                ((IOzPbxExtensionRegistered)existingExtension).InnerExtension = null;
                existingExtension.CallOnDisconnected();
                return true;
            }
            // Handle the "normal" phone number case
            existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionWithNumber && ((IOzPbxExtensionWithNumber)x).ExtensionID == extension.ExtensionID).First();
            if (existingExtension != null)
            {
                if (existingExtension is IOzPbxExtensionRegistered)
                {
                    ((IOzPbxExtensionRegistered)existingExtension).InnerExtension = null;
                }
                existingExtension.CallOnDisconnected();
                return true;
            }
            // General case
            existingExtension = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered && ((IOzPbxExtensionRegistered)x).InnerExtension != null && (((IOzPbxExtensionRegistered)x).InnerExtension == extension || ((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == extension.ExtensionID)).First();

            if (existingExtension != null)
            {
                ((IOzPbxExtensionRegistered)existingExtension).InnerExtension = null;
                OzConnectionManager.Instance.UpdateItem(existingExtension);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to remove the specified SIP extension (e.g. a SIP phone) from the Gateway.
        /// </summary>
        /// <param name="extension">The SIP extension must be present in the Gateway.</param>
        /// <returns>True if the SIP extension was removed, false otherwise.</returns>
        public bool TryRemoveSIPExtension(ISIPExtension extension)
        {
            // An ISIPExtension is removed by the same rules as any other extension.
            return TryRemoveExtension(extension);
        }

        /// <summary>
        /// Gets all extensions in the Gateway.
        /// </summary>
        /// <returns>The list of extensions.</returns>
        public List<IExtensionBase> GetExtensions()
        {
            lock (_sync)
            {
                List<IExtensionBase> extensions = new List<IExtensionBase>();
                // Only connections that currently hold an inner extension are listed; a new list
                // is built on every call, so callers may change it freely.
                foreach (OzC connection in OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered && ((IOzPbxExtensionRegistered)x).InnerExtension != null).Query())
                {
                    extensions.Add(((IOzPbxExtensionRegistered)connection).InnerExtension);
                }
                return extensions;
            }
        }

        /// <summary>
        /// Indicates whether the Gateway contains the specified extension.
        /// </summary>
        /// <param name="extension">The extension to check. Must not be null.</param>
        /// <returns>True if the Gateway contains the extension, false otherwise.</returns>
        public bool Contains(ISIPExtension extension)
        {
            // The extension is dereferenced without a null check, so callers must pass a non-null
            // value.
            lock (_sync)
            {
                // Matching is by extension ID only; the count is taken over the whole query rather
                // than stopping at the first match.
                var count = OzConnectionManager.Instance.Select().Where(x => x is IOzPbxExtensionRegistered 
                    && ((IOzPbxExtensionRegistered)x).InnerExtension != null 
                    && (((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == extension.ExtensionID 
                        || ((IOzPbxExtensionRegistered)x).InnerExtension.ExtensionID == extension.ExtensionID)).Query().Count;
                if (count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// An event that is invoked when an IC is added into the Ozeki object manager.
        /// </summary>
        public event EventHandler<VoIPEventArgs<Ozeki.VoIP.IExtensionBase>> ExtensionAdded;

        /// <summary>
        /// Calls the ExtensionAdded event, based on the Object Manager's findings for the provided extension.
        /// </summary>
        /// <param name="extension">The added extension.</param>
        private void CallOnExtensionAdded(Ozeki.VoIP.IExtensionBase extension)
        {
            // Search for the corresponding object
            OzC foundIC = findExtensionC(extension.ExtensionID);
            // When no connection matches the ID, the event is not raised either.
            if (foundIC == null)
            {
                return;
            }
            // If the found object is of our type
            if (foundIC is IOzPbxExtensionWithNumber)
            {
                ((IOzPbxExtensionWithNumber)foundIC).HandleExtensionRegistered();
            }
            else
            {
                foundIC.CallOnConnected();
            }
            // Call our event handler
            if (ExtensionAdded != null)
            {
                // Raised after the connection has been updated, so handlers see the new state.
                ExtensionAdded(this, new VoIPEventArgs<IExtensionBase>(extension));
            }
        }

        /// <summary>
        /// An event that is invoked when an IC is removed from the Ozeki object manager.
        /// </summary>
        public event EventHandler<VoIPEventArgs<Ozeki.VoIP.IExtensionBase>> ExtensionRemoved;

        /// <summary>
        /// Calls the ExtensionRemoved event, based on the Object Manager's findings for the provided extension.
        /// </summary>
        /// <param name="extension">The removed extension.</param>
        private void CallOnExtensionRemoved(Ozeki.VoIP.IExtensionBase extension)
        {
            // Search for the corresponding object
            OzC foundIC = findExtensionC(extension.ExtensionID);
            // When no connection matches the ID, the event is not raised either.
            if (foundIC == null)
            {
                return;
            }
            // If the found object is of our type
            if (foundIC is IOzPbxExtensionWithNumber)
            {
                ((IOzPbxExtensionWithNumber)foundIC).HandleExtensionUnregistered();
            }
            else
            {
                foundIC.CallOnDisconnected();
            }
            // Call our event handler
            if (ExtensionRemoved != null)
            {
                ExtensionRemoved(this, new VoIPEventArgs<IExtensionBase>(extension));
            }
        }

        /// <summary>
        /// Single instance access. Dependency graph singleton lifecylce!
        /// </summary>
        public static OzPbxExtensionManager Instance { get { return _instance; } }

        /// <summary>
        /// Creates an instance and returns it.
        /// </summary>
        /// <returns>The instance.</returns>
        private static OzPbxExtensionManager CreateInstance()
        {
            // Double-checked creation: the outer test avoids taking the lock once the instance
            // exists, the inner test stops two threads that both passed the outer test from
            // creating two instances.
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzPbxExtensionManager();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Static initialize. Must be done on application startup!
        /// </summary>
        public static void RegisterConstructorInDependencyGraph()
        {
            // Only the factory is registered here; the instance itself is created when the
            // dependency graph first calls it.
            PBXDependencyGraph.ExtensionContainerConstructor = CreateInstance;
        }
    }
}
