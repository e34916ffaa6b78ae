/*
 * Declares the send page, whose behaviour comes entirely from Page_Composer.
 */
namespace Ozeki
{
    public class Page_SMSMessenger_Send : Page_Composer
    {
    }
}
