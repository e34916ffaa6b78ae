/*
 * Maps icon names to relative SVG paths for the social media set, and describes the set to the
 * OzIconResource base through four overridden properties. Each path is built by putting a file
 * name after the folder constant. Every path member is a public const string, so the concatenation
 * happens at compile time and each value can be used where a constant expression is required, such
 * as a switch label or an attribute argument. The set's representative icon reuses one of these
 * path constants. Nothing is read from disk here; the strings are only names.
 */
namespace Ozeki
{
    /// <summary>
    /// Adds only constants and property overrides, so every path is reached statically through the
    /// class name, e.g. OzIcon_social_media.facebook.
    /// </summary>
    public class OzIcon_social_media : OzIconResource
    {
        /// <summary>
        /// Private by default and shared by every path below. The trailing slash makes dirname +
        /// "amazon.svg" yield "OzIcon_social_media/amazon.svg". Editing this value moves every icon
        /// in the set at once, and since it is const, whatever replaces it must still be a constant
        /// expression.
        /// </summary>
        const string dirname = "OzIcon_social_media/";

        /// <summary>
        /// Brand icons in this first run use plain file names with no numeric prefix. Because these
        /// are public constants, other assemblies copy the string in when they are compiled, so
        /// renaming a file means rebuilding the callers as well, not only this class.
        /// </summary>
        public const string amazon = dirname + "amazon.svg";
        public const string android = dirname + "android.svg";
        /// <summary>
        /// The file is apple_1.svg, not apple.svg, so here the identifier and the file name differ.
        /// </summary>
        public const string apple = dirname + "apple_1.svg";
        public const string behance = dirname + "behance.svg";
        public const string blackberry = dirname + "blackberry.svg";
        public const string blogger = dirname + "blogger.svg";
        public const string deviantart = dirname + "deviantart.svg";
        public const string dribbble = dirname + "dribbble.svg";
        public const string dropbox = dirname + "dropbox.svg";
        public const string facebook = dirname + "facebook.svg";
        public const string flickr = dirname + "flickr.svg";
        /// <summary>
        /// Identifiers swap the file name's hyphen for an underscore, because hyphens are not
        /// allowed in C# names: google_chrome maps to google-chrome.svg.
        /// </summary>
        public const string google_chrome = dirname + "google-chrome.svg";
        public const string google_drive = dirname + "google-drive.svg";
        public const string google_play = dirname + "google-play.svg";
        public const string google_plus = dirname + "google-plus.svg";
        public const string instagram = dirname + "instagram.svg";
        public const string internet_explorer = dirname + "internet-explorer.svg";
        public const string kickstarter = dirname + "kickstarter.svg";
        public const string linkedin = dirname + "linkedin.svg";
        public const string opera = dirname + "opera.svg";
        public const string paypal = dirname + "paypal.svg";
        public const string picasa = dirname + "picasa.svg";
        public const string pinterest = dirname + "pinterest.svg";
        public const string reddit = dirname + "reddit.svg";
        public const string skype = dirname + "skype.svg";
        public const string snapchat = dirname + "snapchat.svg";
        public const string soundcloud = dirname + "soundcloud.svg";
        public const string steam = dirname + "steam.svg";
        public const string stumbleupon = dirname + "stumbleupon.svg";
        public const string tumblr = dirname + "tumblr.svg";
        public const string twitter = dirname + "twitter.svg";
        public const string viber = dirname + "viber.svg";
        public const string vimeo = dirname + "vimeo.svg";
        public const string vine = dirname + "vine.svg";
        public const string whatsapp = dirname + "whatsapp.svg";
        public const string windows = dirname + "windows.svg";
        public const string wordpress = dirname + "wordpress.svg";
        public const string yahoo = dirname + "yahoo.svg";
        public const string yelp = dirname + "yelp.svg";
        public const string youtube = dirname + "youtube.svg";
        /// <summary>
        /// A numbered series starts here with prefixes 001 to 050. Later runs restart at 001 in the
        /// same folder, so a prefix alone does not identify a file: compare 001-chat.svg here with
        /// 001-home.svg below.
        /// </summary>
        public const string chat = dirname + "001-chat.svg";
        public const string id = dirname + "002-id.svg";
        public const string strategy = dirname + "003-strategy.svg";
        public const string structure = dirname + "004-structure.svg";
        public const string networking = dirname + "005-networking.svg";
        public const string business = dirname + "006-business.svg";
        public const string team = dirname + "007-team.svg";
        public const string archive = dirname + "008-archive.svg";
        public const string interview = dirname + "009-interview.svg";
        public const string puzzle = dirname + "010-puzzle.svg";
        public const string conference = dirname + "011-conference.svg";
        public const string job_promotion = dirname + "012-job-promotion.svg";
        public const string global = dirname + "013-global.svg";
        public const string task = dirname + "014-task.svg";
        public const string effective = dirname + "015-effective.svg";
        public const string effort = dirname + "016-effort.svg";
        public const string motivate = dirname + "017-motivate.svg";
        public const string determination = dirname + "018-determination.svg";
        public const string leadership = dirname + "019-leadership.svg";
        public const string conflict = dirname + "020-conflict.svg";
        public const string cooperation = dirname + "021-cooperation.svg";
        public const string coordination = dirname + "022-coordination.svg";
        public const string brainstorming = dirname + "023-brainstorming.svg";
        public const string time_management = dirname + "024-time-management.svg";
        public const string labyrinth = dirname + "025-labyrinth.svg";
        public const string analysis = dirname + "026-analysis.svg";
        public const string monitoring = dirname + "027-monitoring.svg";
        public const string behavior = dirname + "028-behavior.svg";
        public const string management = dirname + "029-management.svg";
        public const string performance = dirname + "030-performance.svg";
        public const string certificate = dirname + "031-certificate.svg";
        /// <summary>
        /// The digits in these identifiers do not follow the file numbering: networking5 maps to
        /// 032-networking-1.svg and networking4 to 033-networking-2.svg.
        /// </summary>
        public const string networking5 = dirname + "032-networking-1.svg";
        public const string networking4 = dirname + "033-networking-2.svg";
        public const string meeting = dirname + "034-meeting.svg";
        public const string manager = dirname + "035-manager.svg";
        public const string profit = dirname + "036-profit.svg";
        public const string document = dirname + "037-document.svg";
        public const string startup = dirname + "038-startup.svg";
        public const string hierarchy = dirname + "039-hierarchy.svg";
        public const string evaluation = dirname + "040-evaluation.svg";
        public const string settings = dirname + "041-settings.svg";
        public const string deadline = dirname + "042-deadline.svg";
        public const string office = dirname + "043-office.svg";
        public const string briefcase = dirname + "044-briefcase.svg";
        public const string organization = dirname + "045-organization.svg";
        public const string achievement = dirname + "046-achievement.svg";
        public const string handshake = dirname + "047-handshake.svg";
        public const string target = dirname + "048-target.svg";
        public const string presentation = dirname + "049-presentation.svg";
        public const string teamwork = dirname + "050-teamwork.svg";
        /// <summary>
        /// The second numbered run, again 001 to 050. Where a word repeats from another run, an
        /// underscore suffix tells the two apart, as with settings_1 for 034-settings.svg versus
        /// settings for 041-settings.svg.
        /// </summary>
        public const string home = dirname + "001-home.svg";
        public const string person = dirname + "002-person.svg";
        public const string person_1 = dirname + "003-person.svg";
        public const string add = dirname + "004-add.svg";
        public const string contact = dirname + "005-contact.svg";
        public const string request = dirname + "006-request.svg";
        public const string group = dirname + "007-group.svg";
        /// <summary>
        /// The file name holds a literal space, not a hyphen, so the string must match the file on
        /// disk with that space. The same holds for paper_plane and video_player below.
        /// </summary>
        public const string video_call = dirname + "008-video call.svg";
        public const string dating = dirname + "009-dating.svg";
        public const string search = dirname + "010-search.svg";
        public const string login = dirname + "011-login.svg";
        public const string notification = dirname + "012-notification.svg";
        public const string camera = dirname + "013-camera.svg";
        public const string bird = dirname + "014-bird.svg";
        public const string agenda = dirname + "015-agenda.svg";
        public const string ghost = dirname + "016-ghost.svg";
        public const string fire = dirname + "017-fire.svg";
        public const string rss = dirname + "018-rss.svg";
        public const string spotify = dirname + "019-spotify.svg";
        public const string music = dirname + "020-music.svg";
        public const string blog = dirname + "021-blog.svg";
        public const string network = dirname + "022-network.svg";
        public const string game = dirname + "023-game.svg";
        public const string paper_plane = dirname + "024-paper plane.svg";
        public const string phonebook = dirname + "025-phonebook.svg";
        public const string rate = dirname + "026-rate.svg";
        public const string cellphone = dirname + "027-cellphone.svg";
        public const string password = dirname + "028-password.svg";
        public const string download = dirname + "029-download.svg";
        public const string upload = dirname + "030-upload.svg";
        public const string ask = dirname + "031-ask.svg";
        public const string link = dirname + "032-link.svg";
        public const string heart = dirname + "033-heart.svg";
        public const string settings_1 = dirname + "034-settings.svg";
        public const string location = dirname + "035-location.svg";
        public const string network_1 = dirname + "036-network.svg";
        /// <summary>
        /// chat_2 comes before chat_1 and maps to 037-chat.svg, while chat_1 maps to 038-chat.svg.
        /// Together with chat (001) and chat1 (026), these name four distinct chat files in the
        /// folder.
        /// </summary>
        public const string chat_2 = dirname + "037-chat.svg";
        public const string chat_1 = dirname + "038-chat.svg";
        public const string image = dirname + "039-image.svg";
        public const string shopping = dirname + "040-shopping.svg";
        public const string newspaper = dirname + "041-newspaper.svg";
        public const string october = dirname + "042-october.svg";
        public const string webcam = dirname + "043-webcam.svg";
        public const string like = dirname + "044-like.svg";
        public const string charging = dirname + "045-charging.svg";
        public const string dislike = dirname + "046-dislike.svg";
        public const string mail = dirname + "047-mail.svg";
        public const string video_player = dirname + "048-video player.svg";
        public const string keyboard = dirname + "049-keyboard.svg";
        public const string camera_1 = dirname + "050-camera.svg";
        /// <summary>
        /// The third run, 001 to 030. Here identifiers drop separators altogether and a trailing
        /// digit marks repeats, e.g. smartphone7 for 001-smartphone-7.svg.
        /// </summary>
        public const string smartphone7 = dirname + "001-smartphone-7.svg";
        public const string browser5 = dirname + "002-browser-5.svg";
        public const string browser4 = dirname + "003-browser-4.svg";
        public const string user1 = dirname + "004-user-1.svg";
        public const string smartphone6 = dirname + "005-smartphone-6.svg";
        public const string browser3 = dirname + "006-browser-3.svg";
        public const string networking2 = dirname + "007-networking-2.svg";
        public const string browser2 = dirname + "008-browser-2.svg";
        public const string networking1 = dirname + "009-networking-1.svg";
        public const string email = dirname + "010-email.svg";
        public const string user = dirname + "011-user.svg";
        public const string networking3 = dirname + "012-networking.svg";
        public const string smartphone5 = dirname + "013-smartphone-5.svg";
        public const string smartphone4 = dirname + "014-smartphone-4.svg";
        public const string megaphone = dirname + "015-megaphone.svg";
        /// <summary>
        /// network1 points at 016-network.svg, which is a different file from network (022) and
        /// network_1 (036) in the previous run.
        /// </summary>
        public const string network1 = dirname + "016-network.svg";
        public const string smartphone3 = dirname + "017-smartphone-3.svg";
        public const string socialmedia1 = dirname + "018-social-media-1.svg";
        public const string placeholder = dirname + "019-placeholder.svg";
        public const string responsive = dirname + "020-responsive.svg";
        public const string browser1 = dirname + "021-browser-1.svg";
        public const string smartphone2 = dirname + "022-smartphone-2.svg";
        public const string browser = dirname + "023-browser.svg";
        public const string photocamera = dirname + "024-photo-camera.svg";
        public const string internet = dirname + "025-internet.svg";
        public const string chat1 = dirname + "026-chat.svg";
        public const string videoplayer = dirname + "027-video-player.svg";
        public const string smartphone1 = dirname + "028-smartphone-1.svg";
        public const string socialmedia = dirname + "029-social-media.svg";
        /// <summary>
        /// smartphone is 030-smartphone.svg, the same string as smartphone8 further down. Both
        /// constants compare equal and name one file.
        /// </summary>
        public const string smartphone = dirname + "030-smartphone.svg";
        /// <summary>
        /// The fourth run, 001 to 030. user2 maps to 001-user-1.svg, while user1 above maps to
        /// 004-user-1.svg; these are two different files.
        /// </summary>
        public const string user2 = dirname + "001-user-1.svg";
        public const string mobilephone9 = dirname + "002-mobile-phone-9.svg";
        public const string globe1 = dirname + "003-globe-1.svg";
        public const string printer = dirname + "004-printer.svg";
        public const string mobilephone8 = dirname + "005-mobile-phone-8.svg";
        public const string computer3 = dirname + "006-computer-3.svg";
        public const string mobilephone7 = dirname + "007-mobile-phone-7.svg";
        public const string computer2 = dirname + "008-computer-2.svg";
        public const string laptop3 = dirname + "009-laptop-3.svg";
        public const string mobilephone6 = dirname + "010-mobile-phone-6.svg";
        public const string laptop2 = dirname + "011-laptop-2.svg";
        public const string mobilephone5 = dirname + "012-mobile-phone-5.svg";
        public const string cloud = dirname + "013-cloud.svg";
        public const string user3 = dirname + "014-user.svg";
        /// <summary>
        /// The identifier stays as written; it maps to 015-mobile-phone-4.svg.
        /// </summary>
        public const string mobilephon4e = dirname + "015-mobile-phone-4.svg";
        public const string globe = dirname + "016-globe.svg";
        public const string browser6 = dirname + "017-browser.svg";
        public const string videoplayer1 = dirname + "018-video-player.svg";
        public const string laptop1 = dirname + "019-laptop-1.svg";
        public const string profile = dirname + "020-profile.svg";
        public const string mobilephone3 = dirname + "021-mobile-phone-3.svg";
        public const string mobilephone2 = dirname + "022-mobile-phone-2.svg";
        public const string mobilephone1 = dirname + "023-mobile-phone-1.svg";
        /// <summary>
        /// computer maps to 024-computer-1.svg and computer1 maps to 027-computer.svg, so the
        /// trailing digits are the reverse of the files' digits.
        /// </summary>
        public const string computer = dirname + "024-computer-1.svg";
        public const string mobilephone = dirname + "025-mobile-phone.svg";
        public const string laptop = dirname + "026-laptop.svg";
        public const string computer1 = dirname + "027-computer.svg";
        public const string music1 = dirname + "028-music.svg";
        /// <summary>
        /// Same path as socialmedia above, 029-social-media.svg, so both names yield equal strings.
        /// smartphone8 on the next line likewise equals smartphone.
        /// </summary>
        public const string socialmedia2 = dirname + "029-social-media.svg";
        public const string smartphone8 = dirname + "030-smartphone.svg";
        /// <summary>
        /// The fifth run, 001 to 030. smartphone9, smartphone10 and smartphone11 continue the
        /// smartphone numbering from earlier runs rather than matching these file numbers.
        /// </summary>
        public const string apps = dirname + "001-apps.svg";
        public const string applications = dirname + "002-applications.svg";
        public const string bluetooth = dirname + "003-bluetooth.svg";
        public const string phonecall = dirname + "004-phone-call.svg";
        public const string phonecall1 = dirname + "005-phone-call-1.svg";
        public const string message = dirname + "006-message.svg";
        public const string joypad = dirname + "007-joypad.svg";
        public const string gps = dirname + "008-gps.svg";
        public const string heartrate = dirname + "009-heart-rate.svg";
        public const string website = dirname + "010-website.svg";
        public const string app = dirname + "011-app.svg";
        public const string mail1 = dirname + "012-mail.svg";
        public const string music2 = dirname + "013-music.svg";
        public const string compass = dirname + "014-compass.svg";
        public const string smartphone11 = dirname + "015-smartphone.svg";
        public const string commerce = dirname + "016-commerce.svg";
        public const string app1 = dirname + "017-app-1.svg";
        public const string gallery = dirname + "018-gallery.svg";
        public const string qrcode = dirname + "019-qr-code.svg";
        public const string headphones = dirname + "020-headphones.svg";
        /// <summary>
        /// smartphone9 maps to 021-smartphone-1.svg, which differs from smartphone1
        /// (028-smartphone-1.svg) even though both files end in -1.
        /// </summary>
        public const string smartphone9 = dirname + "021-smartphone-1.svg";
        public const string seo = dirname + "022-seo.svg";
        public const string settings1 = dirname + "023-settings.svg";
        public const string purchase = dirname + "024-purchase.svg";
        public const string smartwatch = dirname + "025-smartwatch.svg";
        public const string alarm = dirname + "026-alarm.svg";
        public const string unlock = dirname + "027-unlock.svg";
        public const string videoplayer2 = dirname + "028-video-player.svg";
        public const string smartphone10 = dirname + "029-smartphone-2.svg";
        public const string website1 = dirname + "030-website-1.svg";

        /// <summary>
        /// The display name and description are fixed literals returned on every read; the
        /// expression bodies hold no backing state.
        /// </summary>
        public override string GetName => "Social media";
        public override string GetDescription => "Social media icon Set";
        /// <summary>
        /// Returns the facebook constant, so the set's representative icon is
        /// OzIcon_social_media/facebook.svg and follows that constant if it changes.
        /// </summary>
        public override string GetIcon => facebook;
        /// <summary>
        /// Always 0. OzIcon_sport also returns 0, so Order alone does not tell these two sets
        /// apart.
        /// </summary>
        public override int Order => 0;
    }
}
