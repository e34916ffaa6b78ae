/*
 * Registers the email client types and their type selectors with the framework and, on start,
 * creates one shared connection that serves any email provider. The feature is a lazily created
 * singleton, depends on the communication feature, and keeps the created connection in a public
 * static field.
 */
namespace Ozeki;

[OzA_NiceTypeName("E-mail")]
public class OzFeatureEmail : OzFeature
{
    #region Singleton

    private static readonly object _sync = new();
    private static OzFeatureEmail _instance;

    public static OzFeatureEmail Instance
    {
        get
        {
            // Fast path without locking once the instance exists.
            if (null != _instance)
            {
                return _instance;
            }

            lock (_sync)
            {
                // Checked again inside the lock because another thread may have created the
                // instance between the first check and acquiring the lock.
                if (null != _instance)
                {
                    return _instance;
                }

                _instance = new OzFeatureEmail();
                return _instance;
            }
        }
    }

    #endregion

    protected OzFeatureEmail()
    {
    }

    /// <summary>
    /// This email connection can fetch and send emails from every email provider.
    /// </summary>
    public static OzC_AnyEmailServiceProvider C_AnyEmailServiceProvider;

    protected override void DoInitialize()
    {
    }

    protected override void DoAddSitemapNodes()
    {
        SetupRedirections();
    }

    private void SetupRedirections()
    {
    }

    protected override void DoRegisterTypes()
    {
        // Email client entities use the icon type selector that lists Gmail, SMTP and POP3.
        OzEntityDescription<OzC_EmailClient>.Get.TypeSelector = typeof(OzGPC_TypeSelector_C_EmailClient);
        OzTypeSelector_Reg<OzContent>.RegisterType(typeof(OzEmailMessage));
        OzEntityDescription<OzC_Messaging_Email>.Get.TypeSelector = typeof(OzGPC_TypeSelector_C_Messaging_Email);
        OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzC_Messaging_Email));
        // Each of the four client types is registered under OzC_Messaging_Email,
        // IOzSMSNetConnection and IOzChatAccount, so each of those selectors offers it.
        OzTypeSelector_Reg<OzC_Messaging_Email>.RegisterType(typeof(OzC_EmailClient_Gmail));
        OzTypeSelector_Reg<OzC_Messaging_Email>.RegisterType(typeof(OzC_EmailClient_SMTP));
        OzTypeSelector_Reg<OzC_Messaging_Email>.RegisterType(typeof(OzC_EmailClient_POP3));
        OzTypeSelector_Reg<OzC_Messaging_Email>.RegisterType(typeof(OzC_EmailClient_IMAP));
        OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_EmailClient_SMTP));
        OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_EmailClient_POP3));
        OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_EmailClient_IMAP));
        OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_EmailClient_Gmail));
        OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_EmailClient_POP3));
        OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_EmailClient_IMAP));
        OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_EmailClient_Gmail));
        OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_EmailClient_SMTP));
    }

    protected override OzFeature[] DoGetDependencies()
    {
        // The communication feature is declared as this feature's dependency.
        return [OzFeatureCommunication.Instance];
    }

    protected override void DoStart()
    {
        createDefaultEmailConnections();
    }

    private void createDefaultEmailConnections()
    {
        // The result goes into the static field and replaces any connection stored there earlier.
        C_AnyEmailServiceProvider = OzC_AnyEmailServiceProvider.CreateAnyEmailConnection();
    }

    protected override void DoStop()
    {
    }
}
