/*
 * Lists delivery-themed SVG file paths, together with further groups of files, as compile-time
 * string constants, and reports the set's name, description, icon and order through OzIconResource
 * overrides. Every value is the private dirname prefix followed by a file name, for example
 * "OzIcon_delivery/017-package.svg". The file numbers restart at 001 three times: a run from 001
 * to 036, a second run from 001 to 036, and a third from 001 to 030. Because of this, the numeric
 * prefix alone does not identify a file, and the whole name after the number must also match.
 */
namespace Ozeki
{
    public class OzIcon_delivery : OzIconResource
    {
        // Icon name constants
        const string dirname = "OzIcon_delivery/";
        /// <summary>
        /// The constant is named hours, while its file name begins with "24-". The constant name
        /// does not carry the full file name, so copy paths from the value rather than from the
        /// identifier.
        /// </summary>
        public const string hours = dirname + "001-24-hours.svg";
        public const string airplane = dirname + "002-airplane.svg";
        public const string cash_on_delivery = dirname + "003-cash-on-delivery.svg";
        public const string cargo_ship = dirname + "004-cargo-ship.svg";
        public const string cargo_ship_1 = dirname + "005-cargo-ship-1.svg";
        public const string scale = dirname + "006-scale.svg";
        public const string packing_list = dirname + "007-packing-list.svg";
        public const string crate = dirname + "008-crate.svg";
        public const string delivery = dirname + "009-delivery.svg";
        public const string deliver = dirname + "010-deliver.svg";
        public const string delivery_truck = dirname + "011-delivery-truck.svg";
        public const string delivery_1 = dirname + "012-delivery-1.svg";
        public const string forklift = dirname + "013-forklift.svg";
        public const string fragile = dirname + "014-fragile.svg";
        public const string keep_dry = dirname + "015-keep-dry.svg";
        public const string tracking = dirname + "016-tracking.svg";
        public const string package = dirname + "017-package.svg";
        public const string mail = dirname + "018-mail.svg";
        public const string open_box = dirname + "019-open-box.svg";
        public const string order = dirname + "020-order.svg";
        public const string package_1 = dirname + "021-package-1.svg";
        public const string package_2 = dirname + "022-package-2.svg";
        public const string package_3 = dirname + "023-package-3.svg";
        public const string this_side_up = dirname + "024-this-side-up.svg";
        public const string process = dirname + "025-process.svg";
        public const string product = dirname + "026-product.svg";
        /// <summary>
        /// The _1 suffix exists only in the constant name. The file is "027-protected.svg" with no
        /// matching suffix.
        /// </summary>
        public const string protected_1 = dirname + "027-protected.svg";
        public const string receipt = dirname + "028-receipt.svg";
        public const string shipping = dirname + "029-shipping.svg";
        public const string storage = dirname + "030-storage.svg";
        public const string trolley = dirname + "031-trolley.svg";
        public const string trolley_1 = dirname + "032-trolley-1.svg";
        public const string truck = dirname + "033-truck.svg";
        public const string warehouse = dirname + "034-warehouse.svg";
        public const string weight = dirname + "035-weight.svg";
        public const string weight_1 = dirname + "036-weight-1.svg";
        /// <summary>
        /// A second numbering run begins here. For example, "001-airplane.svg" shares the 001
        /// prefix with "001-24-hours.svg" above but names a different file. Constants in this run
        /// add _1 or _2 to tell apart files that share a base name, such as gun, gun_1 and gun_2
        /// for files 002, 012 and 013.
        /// </summary>
        public const string airplane_1 = dirname + "001-airplane.svg";
        public const string gun = dirname + "002-gun.svg";
        public const string backpack = dirname + "003-backpack.svg";
        public const string bazooka = dirname + "004-bazooka.svg";
        public const string binoculars = dirname + "005-binoculars.svg";
        public const string bomb = dirname + "006-bomb.svg";
        public const string bomb_1 = dirname + "007-bomb.svg";
        public const string bottle = dirname + "008-bottle.svg";
        public const string cap = dirname + "009-cap.svg";
        public const string chevron = dirname + "010-chevron.svg";
        public const string grenade = dirname + "011-grenade.svg";
        public const string gun_1 = dirname + "012-gun.svg";
        public const string gun_2 = dirname + "013-gun.svg";
        public const string handcuffs = dirname + "014-handcuffs.svg";
        public const string helicopter = dirname + "015-helicopter.svg";
        public const string helmet = dirname + "016-helmet.svg";
        public const string knife = dirname + "017-knife.svg";
        public const string map = dirname + "018-map.svg";
        /// <summary>
        /// The file name contains a space ("gas mask") rather than a hyphen, so any lookup or URL
        /// built from this value must keep the space or encode it.
        /// </summary>
        public const string gas_mask = dirname + "019-gas mask.svg";
        public const string medal = dirname + "020-medal.svg";
        public const string medal_1 = dirname + "021-medal.svg";
        public const string nuclear_bomb = dirname + "022-nuclear bomb.svg";
        public const string parachute = dirname + "023-parachute.svg";
        public const string radar = dirname + "024-radar.svg";
        public const string radar_1 = dirname + "025-radar.svg";
        public const string walkie_talkie = dirname + "026-walkie talkie.svg";
        public const string rocket = dirname + "027-rocket.svg";
        public const string shield = dirname + "028-shield.svg";
        public const string ship = dirname + "029-ship.svg";
        public const string sniper = dirname + "030-sniper.svg";
        public const string soldier = dirname + "031-soldier.svg";
        public const string submarine = dirname + "032-submarine.svg";
        public const string tank = dirname + "033-tank.svg";
        public const string tent = dirname + "034-tent.svg";
        /// <summary>
        /// The trailing _1 avoids a clash with delivery_truck (file 011) in the first run; this
        /// file name also uses a space.
        /// </summary>
        public const string delivery_truck_1 = dirname + "035-delivery truck.svg";
        public const string bulletproof = dirname + "036-bulletproof.svg";
        /// <summary>
        /// The third numbering run starts here. Its constant names drop the underscore, as in
        /// deliverytruck and letter1, which keeps them distinct from identifiers such as
        /// delivery_truck_1 and mail already declared above.
        /// </summary>
        public const string deliverytruck = dirname + "001-delivery-truck.svg";
        public const string motorbike = dirname + "002-motorbike.svg";
        public const string postman = dirname + "003-postman.svg";
        /// <summary>
        /// The digit at the end of these names mirrors the file suffix when one exists: letter1
        /// maps to "004-letter-1.svg" and mail6 to "009-mail-6.svg".
        /// </summary>
        public const string letter1 = dirname + "004-letter-1.svg";
        public const string package1 = dirname + "005-package.svg";
        public const string envelope1 = dirname + "006-envelope-1.svg";
        public const string book = dirname + "007-book.svg";
        public const string mailbox1 = dirname + "008-mailbox-1.svg";
        public const string mail6 = dirname + "009-mail-6.svg";
        public const string mail5 = dirname + "010-mail-5.svg";
        public const string mail4 = dirname + "011-mail-4.svg";
        public const string mail3 = dirname + "012-mail-3.svg";
        public const string email5 = dirname + "013-email-5.svg";
        public const string placeholder = dirname + "014-placeholder.svg";
        public const string loveletter = dirname + "015-love-letter.svg";
        public const string email4 = dirname + "016-email-4.svg";
        public const string mail2 = dirname + "017-mail-2.svg";
        public const string email3 = dirname + "018-email-3.svg";
        /// <summary>
        /// This constant has no digit, yet it sits in the third run as file 019. The first run has
        /// no mailbox file, so the plain name is still free.
        /// </summary>
        public const string mailbox = dirname + "019-mailbox.svg";
        public const string airmail = dirname + "020-air-mail.svg";
        public const string mail1 = dirname + "021-mail-1.svg";
        public const string trolley1 = dirname + "022-trolley.svg";
        /// <summary>
        /// The name mail7 has no counterpart in the file name "023-mail.svg". The digit was added
        /// because mail is already taken by file 018 of the first run.
        /// </summary>
        public const string mail7 = dirname + "023-mail.svg";
        public const string letter = dirname + "024-letter.svg";
        public const string email2 = dirname + "025-email-2.svg";
        public const string email1 = dirname + "026-email-1.svg";
        public const string stamp = dirname + "027-stamp.svg";
        public const string envelope = dirname + "028-envelope.svg";
        public const string email = dirname + "029-email.svg";
        public const string postoffice = dirname + "030-post-office.svg";

        /// <summary>
        /// Both texts are fixed literals.
        /// </summary>
        public override string GetName => "Delivery";
        public override string GetDescription => "Delivery icon Set";
        /// <summary>
        /// Evaluates to "OzIcon_delivery/010-deliver.svg", not the first file in the list, so the
        /// set's icon comes from the middle of the first run.
        /// </summary>
        public override string GetIcon => deliver;
        /// <summary>
        /// This value equals the contact-us set's Order of 0, so anything that sorts by Order sees
        /// the two sets as tied.
        /// </summary>
        public override int Order => 0;
    }
}
