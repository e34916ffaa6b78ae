using Ozeki.VoIP;

namespace Ozeki.PBX
{
	/// <summary>
	/// Represents a service based extension who's connection is managed the PBX system
    /// and activated only when neccessary.
    /// See OzC_PbxExtension_ConnectionOriented for more information about inner extensions.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "OzC_PbxExtension_Service", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_Service : OzC_PbxExtension_ConnectionOriented
	{
        #region CONSTRUCTORS

        public OzC_PbxExtension_Service()
        {
        }

        public OzC_PbxExtension_Service(string phoneNumber)
            : base(phoneNumber)
        {
        }

        #endregion //CONSTRUCTORS

        #region REGISTRATION STATE /// @cond NoDocumentation

        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Forced on every load or creation, overriding any saved setting before subclass
            // initialisation runs.
            ExtensionConfig.ConnectOnStartup = false;
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }


        #endregion
	}
}
