/*
 * Catalogues the postal service icon set as constant relative SVG paths, numbered 001 to 040
 * inside the set's folder. It overrides the four OzIconResource members with fixed values: a
 * display name containing a space, a description, the mailbox icon as the representative image,
 * and order 0. Each path literal includes the folder itself.
 */
namespace Ozeki;

public class OzIcon_postal_service : OzIconResource{
	private const string dirname = "OzIcon_postal_service/";
	/// <summary>
	/// In this set a suffix on a constant always mirrors the file name: letter_5 is
	/// 018-letter-5.svg, stamp_3 is 031-stamp-3.svg and delivery_truck_1 is
	/// 040-delivery-truck-1.svg.
	/// </summary>
	public const string delivery_truck = "OzIcon_postal_service/001-delivery-truck.svg";
	public const string postbox = "OzIcon_postal_service/002-postbox.svg";
	public const string mailbox = "OzIcon_postal_service/003-mailbox.svg";
	public const string letter = "OzIcon_postal_service/004-letter.svg";
	public const string letter_1 = "OzIcon_postal_service/005-letter-1.svg";
	public const string letter_2 = "OzIcon_postal_service/006-letter-2.svg";
	public const string postbox_1 = "OzIcon_postal_service/007-postbox-1.svg";
	public const string letters = "OzIcon_postal_service/008-letters.svg";
	public const string zip = "OzIcon_postal_service/009-zip.svg";
	public const string letter_3 = "OzIcon_postal_service/010-letter-3.svg";
	public const string seal = "OzIcon_postal_service/011-seal.svg";
	public const string signature = "OzIcon_postal_service/012-signature.svg";
	public const string envelope = "OzIcon_postal_service/013-envelope.svg";
	public const string box = "OzIcon_postal_service/014-box.svg";
	public const string letter_4 = "OzIcon_postal_service/015-letter-4.svg";
	public const string scales = "OzIcon_postal_service/016-scales.svg";
	public const string stamp = "OzIcon_postal_service/017-stamp.svg";
	public const string letter_5 = "OzIcon_postal_service/018-letter-5.svg";
	public const string map = "OzIcon_postal_service/019-map.svg";
	public const string express = "OzIcon_postal_service/020-express.svg";
	public const string barcode = "OzIcon_postal_service/021-barcode.svg";
	public const string cargo_ship = "OzIcon_postal_service/022-cargo-ship.svg";
	public const string express_1 = "OzIcon_postal_service/023-express-1.svg";
	public const string package = "OzIcon_postal_service/024-package.svg";
	public const string package_1 = "OzIcon_postal_service/025-package-1.svg";
	public const string send = "OzIcon_postal_service/026-send.svg";
	public const string post = "OzIcon_postal_service/027-post.svg";
	public const string worldwide = "OzIcon_postal_service/028-worldwide.svg";
	public const string stamp_1 = "OzIcon_postal_service/029-stamp-1.svg";
	public const string stamp_2 = "OzIcon_postal_service/030-stamp-2.svg";
	public const string stamp_3 = "OzIcon_postal_service/031-stamp-3.svg";
	public const string scooter = "OzIcon_postal_service/032-scooter.svg";
	/// <summary>
	/// This shares its name with OzIcon_industrial.forklift, which is 015-forklift.svg, so callers
	/// must qualify the constant with its class.
	/// </summary>
	public const string forklift = "OzIcon_postal_service/033-forklift.svg";
	public const string plane = "OzIcon_postal_service/034-plane.svg";
	public const string umbrella = "OzIcon_postal_service/035-umbrella.svg";
	public const string up = "OzIcon_postal_service/036-up.svg";
	public const string fragile = "OzIcon_postal_service/037-fragile.svg";
	public const string forklift_1 = "OzIcon_postal_service/038-forklift-1.svg";
	public const string signature_1 = "OzIcon_postal_service/039-signature-1.svg";
	public const string delivery_truck_1 = "OzIcon_postal_service/040-delivery-truck-1.svg";
	/// <summary>
	/// The display name has a space, unlike the underscore in the class name.
	/// </summary>
	public override string GetName { get { return "Postal service"; } }
	public override string GetDescription { get { return "Postal service icon Set"; } }
	/// <summary>
	/// This picks mailbox (003-mailbox.svg) rather than either postbox file as the representative
	/// image.
	/// </summary>
	public override string GetIcon { get { return mailbox; } }
    public override int Order { get { return 0; } }
}
