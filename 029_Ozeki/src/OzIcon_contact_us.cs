/*
 * Holds contact-themed SVG icon paths as compile-time string constants and describes the set
 * through overrides of OzIconResource: a display name, a description, a representative icon and an
 * order value. Each value is the private dirname prefix joined to a numbered file name, giving
 * strings of the form "OzIcon_contact_us/NNN-name.svg".
 */
namespace Ozeki
{
    public class OzIcon_contact_us : OzIconResource
    {
        // Icon name constants
        const string dirname = "OzIcon_contact_us/";
        /// <summary>
        /// Public const strings are copied into each assembly that references them when that
        /// assembly is compiled. After a path changes here, callers in other assemblies keep the
        /// old text until they are rebuilt.
        /// </summary>
        public const string send_mail = dirname + "001-send-mail.svg";
        public const string message = dirname + "002-message.svg";
        /// <summary>
        /// The digit suffix in these names runs against the file number: mail_4 is file 003 and
        /// mail_3 is file 004. Read the path itself rather than inferring it from the name.
        /// </summary>
        public const string mail_4 = dirname + "003-mail-4.svg";
        public const string mail_3 = dirname + "004-mail-3.svg";
        public const string telephone_2 = dirname + "005-telephone-2.svg";
        public const string home_message = dirname + "006-home-message.svg";
        public const string mail_2 = dirname + "007-mail-2.svg";
        public const string mobile_phone = dirname + "008-mobile-phone.svg";
        public const string phone_3 = dirname + "009-phone-3.svg";
        public const string mail_1 = dirname + "010-mail-1.svg";
        public const string web = dirname + "011-web.svg";
        public const string mouse = dirname + "012-mouse.svg";
        public const string sending_call = dirname + "013-sending-call.svg";
        public const string online_question = dirname + "014-online-question.svg";
        public const string mail = dirname + "015-mail.svg";
        public const string send_1 = dirname + "016-send-1.svg";
        public const string telephone_1 = dirname + "017-telephone-1.svg";
        public const string telephone = dirname + "018-telephone.svg";
        public const string video_chat = dirname + "019-video-chat.svg";
        public const string template = dirname + "020-template.svg";
        public const string mailbox = dirname + "021-mailbox.svg";
        public const string send = dirname + "022-send.svg";
        public const string contact = dirname + "023-contact.svg";
        public const string globe = dirname + "024-globe.svg";
        public const string world = dirname + "025-world.svg";
        public const string email_5 = dirname + "026-email-5.svg";
        public const string email_4 = dirname + "027-email-4.svg";
        public const string phone_2 = dirname + "028-phone-2.svg";
        public const string write_letter = dirname + "029-write-letter.svg";
        public const string email_3 = dirname + "030-email-3.svg";
        public const string time_call_1 = dirname + "031-time-call-1.svg";
        public const string time_call = dirname + "032-time-call.svg";
        public const string telephone_book = dirname + "033-telephone-book.svg";
        public const string schedule = dirname + "034-schedule.svg";
        public const string website = dirname + "035-website.svg";
        public const string calendar = dirname + "036-calendar.svg";
        public const string address = dirname + "037-address.svg";
        public const string email_2 = dirname + "038-email-2.svg";
        public const string home = dirname + "039-home.svg";
        public const string profile = dirname + "040-profile.svg";
        public const string text = dirname + "041-text.svg";
        public const string phone_1 = dirname + "042-phone-1.svg";
        public const string email_1 = dirname + "043-email-1.svg";
        public const string call_1 = dirname + "044-call-1.svg";
        public const string call = dirname + "045-call.svg";
        public const string chat_1 = dirname + "046-chat-1.svg";
        public const string location = dirname + "047-location.svg";
        public const string email = dirname + "048-email.svg";
        public const string chat = dirname + "049-chat.svg";
        public const string phone = dirname + "050-phone.svg";

        /// <summary>
        /// Both texts are fixed literals and do not depend on the constants above.
        /// </summary>
        public override string GetName => "Contact us";
        public override string GetDescription => "Contact us icon Set";
        /// <summary>
        /// Evaluates to "OzIcon_contact_us/001-send-mail.svg", the first file in the set, which
        /// serves as the set's own icon.
        /// </summary>
        public override string GetIcon => send_mail;
        /// <summary>
        /// The delivery set also returns 0, so this value alone does not order the two sets
        /// relative to each other.
        /// </summary>
        public override int Order => 0;
    }
}
