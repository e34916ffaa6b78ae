/*
 * SVG icon file names for the HTTP SMS service and two user types.
 */
namespace Ozeki;

public class OzIcon_Http
{
    public const string SmsServiceHttp = "oz-smsservice-http-icon.svg";
    public const string ExcelUser = "oz-excel-user-type-icon.svg";
    public const string HttpUser = "oz-httpapi-user-typeicon.svg";
}
