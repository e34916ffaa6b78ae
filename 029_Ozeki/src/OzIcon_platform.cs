/*
 * Lists the platform icon set as five SVG paths without numeric prefixes, and overrides the name,
 * description, representative icon (windows_1) and order (0).
 */
namespace Ozeki;

public class OzIcon_platform : OzIconResource{
	private const string dirname = "OzIcon_platform/";
	public const string windows_1 = "OzIcon_platform/windows_1.svg";
	public const string linux = "OzIcon_platform/linux.svg";
	public const string android_1 = "OzIcon_platform/android_1.svg";
	public const string Ios = "OzIcon_platform/Ios.svg";
	public const string raspberry_pi = "OzIcon_platform/raspberry-pi.svg";
	public override string GetName { get { return "Platform"; } }
	public override string GetDescription { get { return "Platform icon Set"; } }
	public override string GetIcon { get { return windows_1; } }
    public override int Order { get { return 0; } }
}
