/*
 * Maps C# constant names to relative paths of SVG icons in one folder, so other code can name an
 * icon through a compile-time string instead of a literal path. Each path is the folder prefix
 * joined to a file name. The class also overrides the name, description, icon and order properties
 * that describe the set as a whole. The constants hold no state and need no call order; they are
 * read directly through the class name.
 */
namespace Ozeki
{
    /// <summary>
    /// The overrides below compile only because some class in the OzIconResource chain declares
    /// these members virtual, abstract or override.
    /// </summary>
    public class OzIcon_tech_support : OzIconResource
    {
        /// <summary>
        /// The trailing slash makes each join yield a path such as
        /// OzIcon_tech_support/001-video-player.svg. Because dirname is const, every joined value
        /// is folded into a constant at compile time, and assemblies that read these public consts
        /// keep the value they were built with until they are recompiled.
        /// </summary>
        private const string dirname = "OzIcon_tech_support/";
        /// <summary>
        /// The first series runs from 001 to 100; most identifiers are the file name without its
        /// number and extension, with hyphens turned into underscores.
        /// </summary>
        public const string video_player = dirname+"001-video-player.svg";
        public const string folder_2 = dirname+"002-folder-2.svg";
        public const string smartphone_5 = dirname+"003-smartphone-5.svg";
        public const string email_3 = dirname+"004-email-3.svg";
        /// <summary>
        /// Repeated names take a suffix that rises as the file number falls: support_11 is file
        /// 005, support_10 is 026, and plain support is 067.
        /// </summary>
        public const string support_11 = dirname+"005-support-11.svg";
        public const string help_1 = dirname+"006-help-1.svg";
        public const string phone_call_3 = dirname+"007-phone-call-3.svg";
        public const string chat_3 = dirname+"008-chat-3.svg";
        public const string agenda_1 = dirname+"009-agenda-1.svg";
        public const string chat_2 = dirname+"010-chat-2.svg";
        public const string browser = dirname+"011-browser.svg";
        public const string question_4 = dirname+"012-question-4.svg";
        public const string help = dirname+"013-help.svg";
        public const string laptop_3 = dirname+"014-laptop-3.svg";
        public const string email_2 = dirname+"015-email-2.svg";
        public const string video_calling_2 = dirname+"016-video-calling-2.svg";
        public const string video_calling_1 = dirname+"017-video-calling-1.svg";
        public const string video_calling = dirname+"018-video-calling.svg";
        public const string question_3 = dirname+"019-question-3.svg";
        public const string clipboard = dirname+"020-clipboard.svg";
        public const string smartwatch_1 = dirname+"021-smartwatch-1.svg";
        public const string smartwatch = dirname+"022-smartwatch.svg";
        public const string wrench_1 = dirname+"023-wrench-1.svg";
        public const string wrench = dirname+"024-wrench.svg";
        public const string agenda = dirname+"025-agenda.svg";
        public const string support_10 = dirname+"026-support-10.svg";
        public const string support_9 = dirname+"027-support-9.svg";
        public const string support_8 = dirname+"028-support-8.svg";
        public const string tablet_2 = dirname+"029-tablet-2.svg";
        public const string rating = dirname+"030-rating.svg";
        public const string phone_call_2 = dirname+"031-phone-call-2.svg";
        public const string video_call_2 = dirname+"032-video-call-2.svg";
        public const string faq = dirname+"033-faq.svg";
        public const string support_7 = dirname+"034-support-7.svg";
        public const string support_6 = dirname+"035-support-6.svg";
        public const string network = dirname+"036-network.svg";
        public const string coding_1 = dirname+"037-coding-1.svg";
        public const string search_1 = dirname+"038-search-1.svg";
        public const string folder_1 = dirname+"039-folder-1.svg";
        public const string website_1 = dirname+"040-website-1.svg";
        public const string folder = dirname+"041-folder.svg";
        public const string idea = dirname+"042-idea.svg";
        public const string smartphone_4 = dirname+"043-smartphone-4.svg";
        public const string support_5 = dirname+"044-support-5.svg";
        public const string chat_1 = dirname+"045-chat-1.svg";
        public const string support_4 = dirname+"046-support-4.svg";
        public const string support_3 = dirname+"047-support-3.svg";
        public const string forum = dirname+"048-forum.svg";
        public const string website = dirname+"049-website.svg";
        public const string diagnosis = dirname+"050-diagnosis.svg";
        public const string bcompact_discarrel = dirname+"051-compact-disc.svg";
        public const string user_1 = dirname+"052-user-1.svg";
        public const string support_2 = dirname+"053-support-2.svg";
        public const string search = dirname+"054-search.svg";
        public const string clock = dirname+"055-clock.svg";
        public const string malware = dirname+"056-malware.svg";
        public const string telemarketer_7 = dirname+"057-telemarketer-7.svg";
        public const string telemarketer_6 = dirname+"058-telemarketer-6.svg";
        public const string coding = dirname+"059-coding.svg";
        public const string information = dirname+"060-information.svg";
        public const string server = dirname+"061-server.svg";
        /// <summary>
        /// A C# identifier cannot begin with a digit, so the 404 moves to the end of the name;
        /// hours_24 and hours_24_1 below follow the same rule.
        /// </summary>
        public const string error_404 = dirname+"062-404-error.svg";
        public const string telemarketer_5 = dirname+"063-telemarketer-5.svg";
        public const string telemarketer_4 = dirname+"064-telemarketer-4.svg";
        public const string laptop_2 = dirname+"065-laptop-2.svg";
        public const string support_1 = dirname+"066-support-1.svg";
        public const string support = dirname+"067-support.svg";
        public const string smartphone_3 = dirname+"068-smartphone-3.svg";
        public const string smartphone_2 = dirname+"069-smartphone-2.svg";
        public const string delivery_truck = dirname+"070-delivery-truck.svg";
        public const string phone_call_1 = dirname+"071-phone-call-1.svg";
        public const string phone_call = dirname+"072-phone-call.svg";
        public const string settings = dirname+"073-settings.svg";
        public const string info = dirname+"074-info.svg";
        public const string open_mail = dirname+"075-open-mail.svg";
        public const string telemarketer_3 = dirname+"076-telemarketer-3.svg";
        public const string telemarketer_2 = dirname+"077-telemarketer-2.svg";
        public const string email_1 = dirname+"078-email-1.svg";
        public const string email = dirname+"079-email.svg";
        public const string options = dirname+"080-options.svg";
        public const string chat = dirname+"081-chat.svg";
        public const string video_call_1 = dirname+"082-video-call-1.svg";
        public const string video_call = dirname+"083-video-call.svg";
        public const string question_2 = dirname+"084-question-2.svg";
        public const string internet = dirname+"085-internet.svg";
        public const string tablet_1 = dirname+"086-tablet-1.svg";
        public const string tablet = dirname+"087-tablet.svg";
        public const string hours_24_1 = dirname+"088-24-hours-1.svg";
        public const string hours_24 = dirname+"089-24-hours.svg";
        public const string laptop_1 = dirname+"090-laptop-1.svg";
        public const string laptop = dirname+"091-laptop.svg";
        public const string smartphone_1 = dirname+"092-smartphone-1.svg";
        public const string smartphone = dirname+"093-smartphone.svg";
        public const string monitor = dirname+"094-monitor.svg";
        public const string desktop = dirname+"095-desktop.svg";
        public const string user = dirname+"096-user.svg";
        public const string telemarketer_1 = dirname+"097-telemarketer-1.svg";
        public const string telemarketer = dirname+"098-telemarketer.svg";
        public const string question_1 = dirname+"099-question-1.svg";
        public const string question = dirname+"100-question.svg";
        /// <summary>
        /// A second series restarts at 001, so one number prefix can name two files, as
        /// 001-video-player.svg and 001-play.svg do; only the full file name tells them apart.
        /// </summary>
        public const string play = dirname+"001-play.svg";
        public const string stop = dirname+"002-stop.svg";
        public const string record = dirname+"003-record.svg";
        public const string satellite = dirname+"004-satellite.svg";
        /// <summary>
        /// The space in the file name stays in the path while the identifier uses an underscore; if
        /// the path is put into a URL, the space has to be percent-encoded.
        /// </summary>
        public const string flash_drive = dirname+"005-flash drive.svg";
        /// <summary>
        /// The name monitor is already taken by 094-monitor.svg, so this file gets the next free
        /// suffix, 1, not a number taken from its file name; smartphone_6, laptop_4, chat_4,
        /// email_4 and folder_3 below get their suffixes the same way.
        /// </summary>
        public const string monitor_1 = dirname+"006-monitor.svg";
        public const string smartphone_6 = dirname+"007-smartphone.svg";
        public const string video_camera = dirname+"008-video camera.svg";
        public const string projector = dirname+"009-projector.svg";
        public const string radar = dirname+"010-radar.svg";
        public const string newspaper = dirname+"011-newspaper.svg";
        public const string mail = dirname+"012-mail.svg";
        public const string mobile_unit = dirname+"013-mobile unit.svg";
        public const string floppy_disk = dirname+"014-floppy disk.svg";
        public const string microphone = dirname+"015-microphone.svg";
        public const string antenna = dirname+"016-antenna.svg";
        public const string speaker = dirname+"017-speaker.svg";
        public const string router = dirname+"018-router.svg";
        public const string dictaphone = dirname+"019-dictaphone.svg";
        public const string vr_glasses = dirname+"020-vr glasses.svg";
        public const string printer = dirname+"021-printer.svg";
        public const string laptop_4 = dirname+"022-laptop.svg";
        public const string magnifier = dirname+"023-magnifier.svg";
        public const string fax = dirname+"024-fax.svg";
        public const string headphones = dirname+"025-headphones.svg";
        public const string share = dirname+"026-share.svg";
        public const string tv = dirname+"027-tv.svg";
        public const string camera = dirname+"028-camera.svg";
        public const string mp3_player = dirname+"029-mp3 player.svg";
        public const string computer = dirname+"030-computer.svg";
        public const string chat_4 = dirname+"031-chat.svg";
        public const string boombox = dirname+"032-boombox.svg";
        public const string email_4 = dirname+"033-email.svg";

        public const string folder_3 = dirname + "034-folder.svg";
        /// <summary>
        /// download, cloud and placeholder are also declared in OzIcon_web_hosting with different
        /// paths, so the class name a reference uses decides which file it resolves to.
        /// </summary>
        public const string download = dirname + "035-download.svg";
        public const string sim_card = dirname + "036-sim card.svg";
        public const string mixer = dirname + "037-mixer.svg";
        public const string cd = dirname + "038-cd.svg";
        public const string sd_card = dirname + "039-sd card.svg";
        public const string polaroid = dirname + "040-polaroid.svg";
        public const string mouse = dirname + "041-mouse.svg";
        public const string cloud = dirname + "042-cloud.svg";
        public const string film_roll = dirname + "043-film roll.svg";
        public const string telephoto = dirname + "044-telephoto.svg";
        public const string tripod = dirname + "045-tripod.svg";
        public const string webcam = dirname + "046-webcam.svg";
        public const string social_network = dirname + "047-social network.svg";
        public const string privacy = dirname + "048-privacy.svg";
        public const string placeholder = dirname + "049-placeholder.svg";
        public const string gamepad = dirname + "050-gamepad.svg";

        /// <summary>
        /// These four overrides describe the set as a whole, not any single icon in it.
        /// </summary>
        public override string GetName => "Tech support";
        public override string GetDescription => "Tech support icon Set";
        /// <summary>
        /// Returns the full prefixed path OzIcon_tech_support/066-support-1.svg, whereas the sound
        /// set's GetIcon returns Home.svg with no folder.
        /// </summary>
        public override string GetIcon => support_1;
        /// <summary>
        /// Returns 0, the same value OzFrameworkResource.Order returns.
        /// </summary>
        public override int Order => 0;
    }
}
