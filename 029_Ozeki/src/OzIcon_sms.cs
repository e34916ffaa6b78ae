/*
 * Holds file names for the SMS protocol type icons; unlike the icon set classes, it has no base
 * class, no folder prefix, and no name, description or order.
 */
namespace Ozeki;

public class OzIcon_SMS{ //typeIcon icons

	public const string SmsServiceCIMD2 = "oz-smsservice-cimd2-icon.svg";
	public const string SmsUserCIMD2 = "ozcimd2-user-typeicon.svg";
	public const string SmsServiceUCP = "oz-smsservice-ucp-icon.svg";
	public const string SmsUserUCP = "ozucp-user-typeicon.svg";
	public const string SmsServiceSMPP = "oz-smsservice-smpp-icon.svg";
	public const string SmsUserSMPP = "ozsmpp-user-typeicon.svg";
	public const string SmsUserOZX = "ozx-user-typeicon.svg";
}
