/*
 * Describes an extension target returned by a dialplan: an extension ID, dial info, a ring time
 * and named extra parameters. Routing clones a destination before changing it, and compares
 * destinations with Equals to detect loops.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class Destination : IDialplanResult
    {
        /// <summary>
        /// Created in the parameterless constructor, which the other constructors chain to, so it
        /// is never null.
        /// </summary>
        private Dictionary<string, string> additionalParameters;

        public string ExtensionID { get; set; }
        public DialInfo DialInfo { get; set; }
        public int RingTime { get; set; }
        public RoutingResultType Type => RoutingResultType.Extension;

        public IDictionary<string, string> AdditionalParameters
        {
            get { return additionalParameters; }
        }

        public Destination()
        {
            additionalParameters = new Dictionary<string, string>();
        }

        public Destination(string extensionID)
            : this()
        {
            ExtensionID = extensionID;
            DialInfo = new DialInfo(extensionID);
        }

        /// <summary>
        /// The extension ID is the dialed string of the given dial info; for example, Dialed "200"
        /// targets extension "200".
        /// </summary>
        public Destination(DialInfo dialInfo)
            : this()
        {
            DialInfo = dialInfo;
            ExtensionID = dialInfo.Dialed;
        }

        /// <summary>
        /// The first value for a name wins. A duplicate name leaves the dictionary unchanged and
        /// returns false.
        /// </summary>
        public bool AddAdditionalParameter(string name, string value)
        {
            if (additionalParameters.ContainsKey(name))
            {
                return false;
            }

            additionalParameters.Add(name, value);
            return true;
        }

        /// <summary>
        /// Dial info is copied through its own Clone, and the parameters are copied into a new
        /// dictionary, so adding to the copy's parameters does not change this one.
        /// </summary>
        public Destination Clone()
        {
            Destination dest = new Destination();
            dest.ExtensionID = ExtensionID;
            dest.DialInfo = DialInfo != null ? DialInfo.Clone() : null;
            dest.RingTime = RingTime;

            foreach (KeyValuePair<string, string> entry in additionalParameters)
            {
                dest.AddAdditionalParameter(entry.Key, entry.Value);
            }

            return dest;
        }

        /// <summary>
        /// Ring time and extra parameters are ignored. Dial info is compared only when both sides
        /// have it, so a null dial info on either side matches any dial info.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dest = obj as Destination;

            if (dest == null)
            {
                return false;
            }

            if (ExtensionID != dest.ExtensionID)
            {
                return false;
            }

            if (DialInfo != null && dest.DialInfo != null)
            {
                if (!DialInfo.Equals(dest.DialInfo))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return ExtensionID;
        }
    }
}
