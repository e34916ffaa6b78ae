/*
 * Maps constant names to relative SVG paths inside the OzIcon_business_and_people folder, and
 * overrides the four descriptive members inherited through OzIconResource. Every path is built at
 * compile time from the private folder constant plus a file name, so callers refer to a file by
 * member name rather than by a raw string. The numbered files come in four runs that each restart
 * at 001, with a block of unnumbered people files before the last run. Member names add _N or a
 * bare digit to stay distinct, and those digits need not match any digit in the file name, so the
 * value string is what decides which file a member selects.
 */
namespace Ozeki
{
    public class OzIcon_business_and_people : OzIconResource
    {
        /// <summary>
        /// The trailing slash is required for concatenation: "OzIcon_business_and_people/" +
        /// "001-agreement.svg" gives "OzIcon_business_and_people/001-agreement.svg". Because it is
        /// private, callers see only the finished paths, and renaming the folder means changing
        /// this one constant.
        /// </summary>
        private const string dirname = "OzIcon_business_and_people/";
        /// <summary>
        /// Start of the first numbered run, 001 to 036. Each value is a public const, so assemblies
        /// that read it embed the string at compile time and need a rebuild to see a changed path.
        /// </summary>
        public const string agreement = dirname+"001-agreement.svg";
        public const string meeting = dirname+"002-meeting.svg";
        public const string choose = dirname+"003-choose.svg";
        public const string choosing = dirname+"004-choosing.svg";
        public const string collaboration = dirname+"005-collaboration.svg";
        public const string communications = dirname+"006-communications.svg";
        public const string conference = dirname+"007-conference.svg";
        public const string connection = dirname+"008-connection.svg";
        /// <summary>
        /// In this run the file names themselves carry -1 or -2, so the member suffix mirrors the
        /// file name: connection_1 maps to 009-connection-1.svg.
        /// </summary>
        public const string connection_1 = dirname+"009-connection-1.svg";
        public const string corporation = dirname+"010-corporation.svg";
        public const string employee = dirname+"011-employee.svg";
        public const string goal = dirname+"012-goal.svg";
        public const string idea = dirname+"013-idea.svg";
        public const string interview = dirname+"014-interview.svg";
        public const string leader = dirname+"015-leader.svg";
        public const string leader_1 = dirname+"016-leader-1.svg";
        public const string management = dirname+"017-management.svg";
        public const string management_1 = dirname+"018-management-1.svg";
        public const string manager = dirname+"019-manager.svg";
        public const string meeting_1 = dirname+"020-meeting-1.svg";
        public const string network = dirname+"021-network.svg";
        public const string opportunities = dirname+"022-opportunities.svg";
        public const string presentation = dirname+"023-presentation.svg";
        public const string presentation_1 = dirname+"024-presentation-1.svg";
        public const string presentation_2 = dirname+"025-presentation-2.svg";
        public const string presenter = dirname+"026-presenter.svg";
        public const string rich_man = dirname+"027-rich-man.svg";
        public const string segment = dirname+"028-segment.svg";
        public const string speaker = dirname+"029-speaker.svg";
        public const string subordination = dirname+"030-subordination.svg";
        public const string target = dirname+"031-target.svg";
        public const string team = dirname+"032-team.svg";
        public const string team_1 = dirname+"033-team-1.svg";
        public const string team_2 = dirname+"034-team-2.svg";
        public const string winner = dirname+"035-winner.svg";
        public const string workgroup = dirname+"036-workgroup.svg";
        /// <summary>
        /// Second numbered run, 001 to 079. 001-mobile.svg now shares its prefix with
        /// 001-agreement.svg in the same folder, so only the full name tells the two apart.
        /// </summary>
        public const string mobile = dirname+"001-mobile.svg";
        public const string application = dirname+"002-application.svg";
        public const string application_1 = dirname+"003-application-1.svg";
        public const string approved = dirname+"004-approved.svg";
        public const string bank = dirname+"005-bank.svg";
        public const string graphs = dirname+"006-graphs.svg";
        public const string bill = dirname+"007-bill.svg";
        public const string bluetooth = dirname+"008-bluetooth.svg";
        public const string calendar = dirname+"009-calendar.svg";
        public const string cancel = dirname+"010-cancel.svg";
        public const string credit_card = dirname+"011-credit-card.svg";
        public const string chat = dirname+"012-chat.svg";
        public const string chat_1 = dirname+"013-chat-1.svg";
        public const string check_list = dirname+"014-check-list.svg";
        public const string coding = dirname+"015-coding.svg";
        public const string currency = dirname+"016-currency.svg";
        public const string customer_service = dirname+"017-customer-service.svg";
        public const string customer_support = dirname+"018-customer-support.svg";
        public const string digital = dirname+"019-digital.svg";
        public const string download = dirname+"020-download.svg";
        public const string email = dirname+"021-email.svg";
        public const string payment_method = dirname+"022-payment-method.svg";
        public const string online_shopping = dirname+"023-online-shopping.svg";
        public const string email_1 = dirname+"024-email-1.svg";
        public const string exchange = dirname+"025-exchange.svg";
        public const string filter = dirname+"026-filter.svg";
        public const string folder = dirname+"027-folder.svg";
        public const string image = dirname+"028-image.svg";
        public const string investment = dirname+"029-investment.svg";
        public const string location = dirname+"030-location.svg";
        /// <summary>
        /// lock is a C# keyword and cannot be used as a plain identifier, so the member gets _1
        /// even though the file is 031-lock.svg with no suffix.
        /// </summary>
        public const string lock_1 = dirname+"031-lock.svg";
        public const string bank_1 = dirname+"032-bank-1.svg";
        public const string battery = dirname+"033-battery.svg";
        public const string hand = dirname+"034-hand.svg";
        public const string info = dirname+"035-info.svg";
        public const string coding_1 = dirname+"036-coding-1.svg";
        public const string payment_method_1 = dirname+"037-payment-method-1.svg";
        public const string mobile_1 = dirname+"038-mobile-1.svg";
        public const string mobile_2 = dirname+"039-mobile-2.svg";
        public const string security = dirname+"040-security.svg";
        public const string security_1 = dirname+"041-security-1.svg";
        public const string unlock = dirname+"042-unlock.svg";
        public const string movie = dirname+"043-movie.svg";
        /// <summary>
        /// Here the suffix only avoids a clash with network, which maps to 021-network.svg. The
        /// file itself is 044-network.svg, with no -1.
        /// </summary>
        public const string network_1 = dirname+"044-network.svg";
        public const string investment_1 = dirname+"045-investment-1.svg";
        public const string newspaper = dirname+"046-newspaper.svg";
        public const string payment_method_2 = dirname+"047-payment-method-2.svg";
        public const string video = dirname+"048-video.svg";
        public const string documents = dirname+"049-documents.svg";
        public const string files_and_folders = dirname+"050-files-and-folders.svg";
        public const string settings = dirname+"051-settings.svg";
        public const string phones = dirname+"052-phones.svg";
        public const string pie_chart = dirname+"053-pie-chart.svg";
        public const string programming = dirname+"054-programming.svg";
        public const string reboot = dirname+"055-reboot.svg";
        public const string receive = dirname+"056-receive.svg";
        public const string refresh = dirname+"057-refresh.svg";
        public const string remove = dirname+"058-remove.svg";
        public const string sale = dirname+"059-sale.svg";
        public const string search = dirname+"060-search.svg";
        public const string search_1 = dirname+"061-search-1.svg";
        public const string send = dirname+"062-send.svg";
        public const string sent = dirname+"063-sent.svg";
        public const string share = dirname+"064-share.svg";
        public const string shopping_bag = dirname+"065-shopping-bag.svg";
        public const string shopping_cart = dirname+"066-shopping-cart.svg";
        public const string technology = dirname+"067-technology.svg";
        public const string speech_bubble = dirname+"068-speech-bubble.svg";
        public const string stopwatch = dirname+"069-stopwatch.svg";
        public const string structure = dirname+"070-structure.svg";
        public const string support = dirname+"071-support.svg";
        public const string stopwatch_1 = dirname+"072-stopwatch-1.svg";
        public const string transfer = dirname+"073-transfer.svg";
        public const string transfer_1 = dirname+"074-transfer-1.svg";
        public const string transfer_2 = dirname+"075-transfer-2.svg";
        public const string upload = dirname+"076-upload.svg";
        public const string video_1 = dirname+"077-video-1.svg";
        public const string video_2 = dirname+"078-video-2.svg";
        public const string wifi = dirname+"079-wifi.svg";
        /// <summary>
        /// Third numbered run, 001 to 096, restarting the prefix count again.
        /// </summary>
        public const string ad = dirname+"001-ad.svg";
        public const string ad_1 = dirname+"002-ad-1.svg";
        public const string ad_2 = dirname+"003-ad-2.svg";
        public const string ad_3 = dirname+"004-ad-3.svg";
        public const string ad_4 = dirname+"005-ad-4.svg";
        /// <summary>
        /// as is a C# keyword, so this member is as_1 while its file is 006-as.svg. ad_5 on the
        /// next line continues the ad_N sequence, which therefore skips over this entry.
        /// </summary>
        public const string as_1 = dirname+"006-as.svg";
        public const string ad_5 = dirname+"007-ad-5.svg";
        public const string ads = dirname+"008-ads.svg";
        public const string ads_1 = dirname+"009-ads-1.svg";
        public const string ads_2 = dirname+"010-ads-2.svg";
        public const string ads_3 = dirname+"011-ads-3.svg";
        public const string ads_4 = dirname+"012-ads-4.svg";
        public const string ads_5 = dirname+"013-ads-5.svg";
        public const string ads_6 = dirname+"014-ads-6.svg";
        public const string ads_7 = dirname+"015-ads-7.svg";
        public const string ads_8 = dirname+"016-ads-8.svg";
        public const string ad_6 = dirname+"017-ad-6.svg";
        public const string ad_7 = dirname+"018-ad-7.svg";
        public const string affiliate = dirname+"019-affiliate.svg";
        public const string ads_9 = dirname+"020-ads-9.svg";
        public const string ads_10 = dirname+"021-ads-10.svg";
        public const string ads_11 = dirname+"022-ads-11.svg";
        public const string people = dirname+"023-people.svg";
        public const string ad_8 = dirname+"024-ad-8.svg";
        public const string ads_12 = dirname+"025-ads-12.svg";
        public const string block = dirname+"026-block.svg";
        public const string light_bulb = dirname+"027-light-bulb.svg";
        /// <summary>
        /// Suffix numbers count uses of a name across the whole class, not the file's own suffix.
        /// email and email_1 are already taken, so 028-email.svg becomes email_2, and
        /// 038-email-1.svg below becomes email_3.
        /// </summary>
        public const string email_2 = dirname+"028-email.svg";
        public const string campaign = dirname+"029-campaign.svg";
        public const string cancel_1 = dirname+"030-cancel.svg";
        public const string chat_2 = dirname+"031-chat.svg";
        public const string choose_1 = dirname+"032-choose.svg";
        public const string click_per_pay = dirname+"033-click-per-pay.svg";
        public const string computer = dirname+"034-computer.svg";
        public const string customer = dirname+"035-customer.svg";
        public const string delete = dirname+"036-delete.svg";
        public const string dollar = dirname+"037-dollar.svg";
        public const string email_3 = dirname+"038-email-1.svg";
        public const string email_4 = dirname+"039-email-2.svg";
        public const string ads_13 = dirname+"040-ads-13.svg";
        public const string focus = dirname+"041-focus.svg";
        public const string gift = dirname+"042-gift.svg";
        public const string global = dirname+"043-global.svg";
        public const string global_1 = dirname+"044-global-1.svg";
        public const string global_2 = dirname+"045-global-2.svg";
        public const string global_3 = dirname+"046-global-3.svg";
        public const string global_4 = dirname+"047-global-4.svg";
        /// <summary>
        /// The suffixes do not follow file order. This plain 048-idea.svg is idea_3 because idea is
        /// already taken, while idea_1 and idea_2 map to 049-idea-1.svg and 050-idea-2.svg.
        /// </summary>
        public const string idea_3 = dirname+"048-idea.svg";
        public const string idea_1 = dirname+"049-idea-1.svg";
        public const string idea_2 = dirname+"050-idea-2.svg";
        public const string king = dirname+"051-king.svg";
        public const string like = dirname+"052-like.svg";
        public const string like_1 = dirname+"053-like-1.svg";
        public const string like_2 = dirname+"054-like-2.svg";
        public const string mail_box = dirname+"055-mail-box.svg";
        public const string message = dirname+"056-message.svg";
        public const string message_1 = dirname+"057-message-1.svg";
        public const string message_2 = dirname+"058-message-2.svg";
        public const string mobile_3 = dirname+"059-mobile.svg";
        public const string mobile_4 = dirname+"060-mobile-1.svg";
        public const string money = dirname+"061-money.svg";
        public const string network_2 = dirname+"062-network.svg";
        /// <summary>
        /// The same out-of-order pattern appears here. newspaper_2 is 063-newspaper.svg and
        /// newspaper_1 is 064-newspaper-1.svg, because newspaper already names 046-newspaper.svg.
        /// </summary>
        public const string newspaper_2 = dirname+"063-newspaper.svg";
        public const string newspaper_1 = dirname+"064-newspaper-1.svg";
        public const string online_shop = dirname+"065-online-shop.svg";
        public const string pamphlet = dirname+"066-pamphlet.svg";
        public const string pay_per_click = dirname+"067-pay-per-click.svg";
        public const string mobile_5 = dirname+"068-mobile-2.svg";
        public const string premium = dirname+"069-premium.svg";
        public const string promote = dirname+"070-promote.svg";
        public const string promotion = dirname+"071-promotion.svg";
        public const string public_relation = dirname+"072-public-relation.svg";
        public const string public_relation_1 = dirname+"073-public-relation-1.svg";
        public const string public_relation_2 = dirname+"074-public-relation-2.svg";
        public const string radio = dirname+"075-radio.svg";
        public const string receive_1 = dirname+"076-receive.svg";
        public const string remove_1 = dirname+"077-remove.svg";
        public const string shopping_bag_1 = dirname+"078-shopping-bag.svg";
        /// <summary>
        /// sale_2 maps to 079-sale.svg while sale_1 below maps to 083-sale-1.svg. Pick members by
        /// value, not by the order their suffixes suggest.
        /// </summary>
        public const string sale_2 = dirname+"079-sale.svg";
        public const string search_2 = dirname+"080-search.svg";
        public const string search_3 = dirname+"081-search-1.svg";
        public const string share_1 = dirname+"082-share.svg";
        public const string sale_1 = dirname+"083-sale-1.svg";
        public const string strategy = dirname+"084-strategy.svg";
        public const string stream = dirname+"085-stream.svg";
        /// <summary>
        /// target_2 maps to the plain 086-target.svg and target_1 to 087-target-1.svg, because
        /// target already names 031-target.svg.
        /// </summary>
        public const string target_2 = dirname+"086-target.svg";
        public const string target_1 = dirname+"087-target-1.svg";
        public const string text = dirname+"088-text.svg";
        public const string text_1 = dirname+"089-text-1.svg";
        public const string tv = dirname+"090-tv.svg";
        public const string tv_1 = dirname+"091-tv-1.svg";
        public const string users = dirname+"092-users.svg";
        public const string value = dirname+"093-value.svg";
        public const string video_3 = dirname+"094-video.svg";
        public const string video_4 = dirname+"095-video-1.svg";
        public const string view = dirname+"096-view.svg";
        /// <summary>
        /// Unnumbered people files start here, so these paths carry no prefix. Duplicate names
        /// switch to a bare digit suffix with no underscore: clerk1 maps to clerk-1.svg.
        /// </summary>
        public const string businesswoman = dirname+"businesswoman.svg";
        public const string chef = dirname+"chef.svg";
        public const string clerk = dirname+"clerk.svg";
        public const string clerk1 = dirname+"clerk-1.svg";
        public const string cowboy = dirname+"cowboy.svg";
        public const string detective = dirname+"detective.svg";
        public const string director = dirname+"director.svg";
        public const string doctor = dirname+"doctor.svg";
        /// <summary>
        /// employee already names 011-employee.svg, so the unnumbered employee.svg gets the
        /// bare-digit name employee1.
        /// </summary>
        public const string employee1 = dirname+"employee.svg";
        public const string girl = dirname+"girl.svg";
        public const string graduate = dirname+"graduate.svg";
        public const string hipster = dirname+"hipster.svg";
        public const string man = dirname+"man.svg";
        public const string photographer = dirname+"photographer.svg";
        public const string policeman = dirname+"policeman.svg";
        public const string rapper = dirname+"rapper.svg";
        public const string salesman = dirname+"salesman.svg";
        public const string scientist = dirname+"scientist.svg";
        /// <summary>
        /// Here the hyphen is dropped instead of becoming an underscore, so scubadiver maps to
        /// scuba-diver.svg.
        /// </summary>
        public const string scubadiver = dirname+"scuba-diver.svg";
        public const string singer = dirname+"singer.svg";
        public const string soldier = dirname+"soldier.svg";
        /// <summary>
        /// student, teacher and the other plain names in this block point at unnumbered files.
        /// OzIcon_academy's student is a different path in another folder, which the class prefix
        /// keeps apart.
        /// </summary>
        public const string student = dirname+"student.svg";
        public const string surgeon = dirname+"surgeon.svg";
        public const string teacher = dirname+"teacher.svg";
        public const string telemarketer = dirname+"telemarketer.svg";
        public const string waiter = dirname+"waiter.svg";
        public const string woman = dirname+"woman.svg";
        public const string worker = dirname+"worker.svg";
        /// <summary>
        /// Second unnumbered block, where the file names themselves end in a bare digit.
        /// businessman1 maps to businessman1.svg and chef1 maps to chef1.svg, matching the earlier
        /// chef.svg plus a digit.
        /// </summary>
        public const string boy = dirname+"boy.svg";
        public const string businessman = dirname+"businessman.svg";
        public const string businessman1 = dirname+"businessman1.svg";
        public const string chauffeur = dirname+"chauffeur.svg";
        public const string chef1 = dirname+"chef1.svg";
        public const string clown = dirname+"clown.svg";
        public const string detective1 = dirname+"detective1.svg";
        public const string director1 = dirname+"director1.svg";
        public const string doctor1 = dirname+"doctor1.svg";
        public const string engineer = dirname+"engineer.svg";
        public const string firefighter = dirname+"firefighter.svg";
        public const string gardener = dirname+"gardener.svg";
        public const string hairdresser = dirname+"hairdresser.svg";
        public const string librarian = dirname+"librarian.svg";
        public const string magician = dirname+"magician.svg";
        public const string miner = dirname+"miner.svg";
        public const string pilot = dirname+"pilot.svg";
        public const string pirate = dirname+"pirate.svg";
        public const string plumber = dirname+"plumber.svg";
        public const string policeman1 = dirname+"policeman1.svg";
        public const string postman = dirname+"postman.svg";
        public const string priest = dirname+"priest.svg";
        public const string programmer = dirname+"programmer.svg";
        public const string receptionist = dirname+"receptionist.svg";
        public const string sailor = dirname+"sailor.svg";
        public const string scientist1 = dirname+"scientist1.svg";
        public const string spaceman = dirname+"spaceman.svg";
        public const string student1 = dirname+"student1.svg";
        public const string surgeon1 = dirname+"surgeon1.svg";
        public const string tourist = dirname+"tourist.svg";
        public const string welder = dirname+"welder.svg";
        public const string worker1 = dirname+"worker1.svg";
        /// <summary>
        /// Fourth numbered run, 001 to 030. Member digits here extend each name's own count rather
        /// than copying the file: gardener1 is 001-gardener.svg, and boy9 on a later line is
        /// 005-boy-9.svg.
        /// </summary>
        public const string gardener1 = dirname+"001-gardener.svg";
        public const string surgeon2 = dirname+"002-surgeon.svg";
        public const string worker2 = dirname+"003-worker.svg";
        public const string sailor1 = dirname+"004-sailor.svg";
        public const string boy9 = dirname+"005-boy-9.svg";
        public const string boy8 = dirname+"006-boy-8.svg";
        public const string boy7 = dirname+"007-boy-7.svg";
        public const string boy6 = dirname+"008-boy-6.svg";
        public const string clown1 = dirname+"009-clown.svg";
        public const string graduated = dirname+"010-graduated.svg";
        public const string pilot2 = dirname+"011-pilot-2.svg";
        public const string man4 = dirname+"012-man-4.svg";
        public const string welder1 = dirname+"013-welder.svg";
        public const string man3 = dirname+"014-man-3.svg";
        public const string man2 = dirname+"015-man-2.svg";
        public const string man1 = dirname+"016-man-1.svg";
        /// <summary>
        /// The man1 to man4 names are taken by the -1 to -4 files, so the plain 017-man.svg becomes
        /// man5.
        /// </summary>
        public const string man5 = dirname+"017-man.svg";
        public const string pilot1 = dirname+"018-pilot-1.svg";
        public const string boy5 = dirname+"019-boy-5.svg";
        public const string businessman2 = dirname+"020-businessman.svg";
        public const string indian = dirname+"021-indian.svg";
        public const string sheriff = dirname+"022-sheriff.svg";
        public const string boy4 = dirname+"023-boy-4.svg";
        public const string diver = dirname+"024-diver.svg";
        public const string boy3 = dirname+"025-boy-3.svg";
        public const string boy2 = dirname+"026-boy-2.svg";
        public const string boy1 = dirname+"027-boy-1.svg";
        public const string chef2 = dirname+"028-chef.svg";
        public const string pilot3 = dirname+"029-pilot.svg";
        public const string worker3 = dirname+"030-boy.svg";
        /// <summary>
        /// These expression-bodied overrides return fixed literals on every read and keep no state.
        /// </summary>
        public override string GetName => "Business and people";

        public override string GetDescription => "Business and people icon Set";


        /// <summary>
        /// Resolves to "OzIcon_business_and_people/001-agreement.svg", so the set's representative
        /// icon follows any change to dirname or agreement.
        /// </summary>
        public override string GetIcon => agreement;

        /// <summary>
        /// Returns 0, the same value the academy set returns.
        /// </summary>
        public override int Order => 0;
    }
}
