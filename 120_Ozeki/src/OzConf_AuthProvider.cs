/*
 * Holds a network service configuration's choice of authentication provider as a global
 * managed-item reference serialized with the data contract. New configs point at the manager's
 * default provider, while loaded ones keep their stored reference. The known-types list lets the
 * serializer handle the config types derived from OzConf_SrvNetworkService.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [KnownType("GetKnownTypes")]
    [DataContract(Name = "OzConf_AuthProvider", Namespace = "Ozeki")]
    public class OzConf_AuthProvider : OzConf
    {
        [DataMember]
        OzManagedItem_RefGlobal<OzAuthenticationProvider> _authProvider;


        [OzA_Form("Authentication",
            Type = typeof(OzGPC_ComboBox4ManagedItemRefGlobal),
            LabelPosition = OzA.LabelPosition.Above,
            Order = 1200,
            GroupBox = "User authentication",
            TabPage = "Advanced",
            GroupBoxHidden = true,
            Description = "Select how to verify usernames and passwords.",
            Popup = "This network service authenticates users. An authentication provider is a module, \r\n            that decides whether the user can login into the system or not. An authentication provider can be\r\n            an SQL server, an LDAP directory or you can store users locally. You can setup authentication providers in the control panel.")]
        public OzManagedItem_RefGlobal<OzAuthenticationProvider> AuthProvider
        {
            // Lazily creates an empty reference, so the getter never returns null, even after the
            // field was set to null.
            get { return _authProvider ?? (_authProvider = new OzManagedItem_RefGlobal<OzAuthenticationProvider>()); }
            set { _authProvider = value; }
        }


        public void SetAuthProvider(OzAuthenticationProvider prov)
        {
            OzManagedItem_RefGlobal<OzAuthenticationProvider> ri = new OzManagedItem_RefGlobal<OzAuthenticationProvider>();
            ri.Item = prov;
            // Replaces the whole reference object rather than changing the current one's Item.
            _authProvider = ri;
        }





        public void SetAuthProviderToNetworkUser()
        {
            var netUsers = OzAuthenticationProviderManager.Instance.Select().Where(x => x is OzAuthenticationProviderNetworkUser).Query();
            // If no OzAuthenticationProviderNetworkUser exists, the current choice is left
            // unchanged; otherwise the first one found is used.
            if (netUsers.Count == 0)
                return;
            var item = netUsers[0];

            if (item == null)
                return;

            SetAuthProvider(item);

        }


        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);

            // Only newly created configs get the default provider; on load the deserialized
            // reference is kept.
            if (createAction == OzCreateAction.Created)
            {
                _authProvider = new OzManagedItem_RefGlobal<OzAuthenticationProvider>();
                _authProvider.Item = OzAuthenticationProviderManager.Instance.DefaultAuthenticationProvider;
            }
        }

        #region Known types

        static Type[] _knownTypes;

        /// <summary>
        /// Fills the known types once, before any instance is made or GetKnownTypes is called.
        /// </summary>
        static OzConf_AuthProvider()
        {
            loadKnownTypes();
        }

        static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzConf_SrvNetworkService), false);
        }

        [OzA_DoNotObfuscate]
        static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        #endregion

    }
}
