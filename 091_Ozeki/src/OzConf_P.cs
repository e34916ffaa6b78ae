/*
 * Base protocol configuration holding a connect timeout (15000 ms by default, set by both
 * constructors), logging flags and an optional ConfigLayerBelow link that stacks configurations
 * into a chain. The name methods all walk that chain recursively and stop at the layer whose
 * ConfigLayerBelow is null. A static constructor asks OzReflection once for the types derived from
 * OzConf_P and caches them for GetKnownTypes.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// OzConf_P stands for "*OzConfig_Protocol*".
    /// OzConf_P is
    /// - the abstract base class for the configuration of all protocols
    /// - an abstract subclass of OzConf (& OzManagedItem). 
    /// - can create & configure a concrete protocol (nearly all derived from OzP)
    /// See also OzP. 
    /// </summary>
    [DataContract(Name = "OzConf_P", Namespace = "Ozeki")]
    [Serializable]
    public class OzConf_P : OzConf
    {
        [DataMember]
        public virtual bool CanLogCommunication { get; set; }

        [DataMember]
        public int ConnectTimeoutInMilliSeconds;

        public bool IncludeRemoteEndpointInLogEntries;

        public bool IsIndependentReceiverThread;

        /// <summary>
        /// Next configuration down the stack; null marks the lowest layer. RecursiveNameArray,
        /// RecursiveName, PartialName and BaseName all follow this link.
        /// </summary>
        public OzConf_P ConfigLayerBelow;

        #region OzManagedItem

        /// <summary>
        /// The override only carries the listing, ordering and data-member attributes; both
        /// accessors pass straight through to the base.
        /// </summary>
        [OzA_List("Configuration name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [DataMember]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        #endregion

        /// <summary>
        /// Lists names from the lowest layer upward: for A over B over C, C returns [C], B returns
        /// [C, B], and A returns [C, B, A].
        /// </summary>
        private string[] RecursiveNameArray()
        {
            if (ConfigLayerBelow == null)
            {
                return new string[] { Name };
            }
            
            string[] above = ConfigLayerBelow.RecursiveNameArray();
            string[] result = new string[above.Length + 1];
            above.CopyTo(result, 0);
            result[above.Length] = Name;
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive match against every layer's name, so with A over B over C,
        /// PartialName("B") is true and PartialName("b") is false.
        /// </summary>
        public bool PartialName(string name)
        {
            foreach (string s in RecursiveNameArray())
            {
                if (s == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins names top-down with semicolons, the reverse order of RecursiveNameArray: A over B
        /// over C gives "A;B;C".
        /// </summary>
        public string RecursiveName()
        {
            StringBuilder result = new StringBuilder();
            result.Append(Name);
            if (ConfigLayerBelow != null)
            {
                result.Append(";");
                result.Append(ConfigLayerBelow.RecursiveName());
            }
            return result.ToString();
        }

        /// <summary>
        /// Name of the lowest layer; for a configuration with no layer below it is its own Name.
        /// </summary>
        public string BaseName
        {
            get
            {
                if (ConfigLayerBelow == null)
                {
                    return Name;
                }
                else
                {
                    return ConfigLayerBelow.BaseName;
                }

            }
        }

        public override string ToString()
        {
            return "Config " + Name;
        }

        public virtual string RemoteEndPointName
        {
            get { return Name; }
        }

        public OzConf_P()
        {
            Init();
        }

        public OzConf_P(string name)
            : base(name)
        {
            Init();
        }

        private void Init()
        {
            ConnectTimeoutInMilliSeconds = 15000;
        }

        #region KnownTypes
        private static Type[] _knownTypes;

        static OzConf_P()
        {
            loadKnownTypes();
        }

        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzConf_P), false);
        }

        /// <summary>
        /// This is an internal method for getting all known types. It is made private to avoid falsely listing this as a possible OzAction
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }
        #endregion

        /// <summary>
        /// Clears the flag whatever createAction is, so a value set before this call does not
        /// survive it.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
             IncludeRemoteEndpointInLogEntries = false;
        }
    }
}
