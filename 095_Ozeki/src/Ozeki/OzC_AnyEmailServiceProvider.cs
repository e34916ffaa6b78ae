namespace Ozeki;

/// <summary>
/// The e-mail connection the e-mail feature keeps for the program itself (not installed among the
/// user's connections): an SMTP client with the default SMTP settings, which the user's settings of
/// any provider may replace.
/// </summary>
[OzA_NiceTypeName("Any e-mail service provider")]
public class OzC_AnyEmailServiceProvider : OzC_EmailClient_SMTP
{
    public static OzC_AnyEmailServiceProvider CreateAnyEmailConnection()
    {
        return new OzC_AnyEmailServiceProvider();
    }
}
