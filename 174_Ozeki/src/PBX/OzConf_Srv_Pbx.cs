/*
 * Holds the serializable PBX service settings: a reference to the authentication provider that
 * checks user logins, and the authentication scheme used for extensions. When a configuration is
 * newly created rather than loaded, it picks a SIP authentication provider as the default. A
 * static constructor collects every subclass of this type across loaded assemblies, and the
 * serializer reads that list through the KnownType method name.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Ozeki.VoIP;

namespace Ozeki.PBX;

[KnownType("GetKnownTypes")]
[DataContract(Name = "OzConf_Srv_Pbx", Namespace = "Ozeki.PBX")]
public class OzConf_Srv_Pbx:OzConf
{
    [DataMember]
    private OzManagedItem_RefGlobal<OzAuthenticationProvider> _authProvider;

    [OzA_Form("Authentication", Type = typeof(OzGPC_ComboBox4ManagedItemRefGlobal), LabelPosition = OzA.LabelPosition.Before, Order = 1200, GroupBox = "User authentication", TabPage = "General", Description = "Select how to verify usernames and passwords.",
        Popup = "This network service authenticates users. An authentication provider is a module, that decides whether the user can login into the system or not. An authentication provider can be an SQL server, an LDAP directory or you can store users locally. You can setup authentication providers in the control panel.")]
    public OzManagedItem_RefGlobal<OzAuthenticationProvider> AuthProvider
    {
        get
        {
            // Creates an empty reference on first read so callers never get null, including when
            // deserialization left the field unset.
            return _authProvider ?? (_authProvider = new OzManagedItem_RefGlobal<OzAuthenticationProvider>());
        }
        set { _authProvider = value; }
    }

    [DataMember(Name="AuthenticationScheme", IsRequired = false)]
    [OzA_Form(
        "AuthenticationScheme",
        Label = "Authentication scheme",
        Description = "Select which scheme to use for authenticating extensions. After modification, existing extensions must be created again.",
        TabPage = "General",
        GroupBox = "User authentication",
        Order = 1201)]
    public AuthenticationScheme AuthenticationScheme { get; set; }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
	    base.InitLoadedOrCreated(createAction);

        // Only freshly created configurations get a default provider; loaded ones keep their
        // stored reference.
        if (createAction == OzCreateAction.Created)
        {
            createAuthProvider();
        }
    }

    private void createAuthProvider()
    {
        var authProviderList = OzAuthenticationProviderManager.Instance.Select().
        Where(x => x is OzAuthenticationProviderSIP).Query();
        // With no SIP provider registered, AuthProvider is left untouched.
        if (authProviderList.Count == 0)
        {
	        return;
        }

        // When several SIP providers match, the first one in the query result is used.
        OzAuthenticationProvider op = authProviderList[0];
        if (op == null)
        {
	        return;
        }
        SetAuthProvider(op);
    }
    public void SetAuthProvider(OzAuthenticationProvider prov)
    {
        // Wraps the provider in a new reference object instead of changing the existing one.
        var r = new OzManagedItem_RefGlobal<OzAuthenticationProvider>();
        r.Item = prov;
        AuthProvider = r;
    }
    static OzConf_Srv_Pbx()
    {
	    loadKnownTypes();
    }

    private static void loadKnownTypes()
    {
        // Runs from the static constructor, so the list is ready before the serializer calls
        // GetKnownTypes.
        _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzConf_Srv_Pbx));
    }

    [OzA_DoNotObfuscate]
    static Type[] GetKnownTypes()
    {
	    return _knownTypes;
    }

    private static Type[] _knownTypes;

}
