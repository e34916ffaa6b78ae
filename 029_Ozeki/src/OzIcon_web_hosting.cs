/*
 * Lists relative SVG paths in a web hosting icon folder as compile-time constants, each built from
 * the folder prefix plus a file name, and overrides the set's name, description, icon and order.
 * Two naming schemes share the folder: numbered files from 001 to 050, then unnumbered files whose
 * identifiers drop their hyphens. Nothing here holds state or needs calls in any order.
 */
namespace Ozeki
{
    public class OzIcon_web_hosting : OzIconResource
    {
        /// <summary>
        /// With the trailing slash, bug_1 becomes OzIcon_web_hosting/001-bug-1.svg. Renaming the
        /// folder means changing this constant and rebuilding every assembly that reads these
        /// public consts, because their values are fixed at compile time.
        /// </summary>
        private const string dirname = "OzIcon_web_hosting/";
        public const string bug_1 = dirname+"001-bug-1.svg";
        /// <summary>
        /// error_404 here and error_404 in OzIcon_tech_support point to different files,
        /// 002-error-404.svg here and 062-404-error.svg there, so a reference picks its file by
        /// class name.
        /// </summary>
        public const string error_404 = dirname+"002-error-404.svg";
        public const string bandwidth = dirname+"003-bandwidth.svg";
        /// <summary>
        /// The suffix rises as the file number falls: servers_10 is file 004, servers_1 is 049, and
        /// plain servers is 050.
        /// </summary>
        public const string servers_10 = dirname+"004-servers-10.svg";
        public const string servers_9 = dirname+"005-servers-9.svg";
        public const string cloud = dirname+"006-cloud.svg";
        public const string download = dirname+"007-download.svg";
        public const string upload = dirname+"008-upload.svg";
        public const string devices = dirname+"009-devices.svg";
        public const string server_6 = dirname+"010-server-6.svg";
        public const string globe_2 = dirname+"011-globe-2.svg";
        public const string protection = dirname+"012-protection.svg";
        public const string database_4 = dirname+"013-database-4.svg";
        public const string calendar = dirname+"014-calendar.svg";
        public const string shield = dirname+"015-shield.svg";
        public const string database_3 = dirname+"016-database-3.svg";
        public const string servers_8 = dirname+"017-servers-8.svg";
        public const string increase = dirname+"018-increase.svg";
        public const string uptime = dirname+"019-uptime.svg";
        public const string bug = dirname+"020-bug.svg";
        public const string browser = dirname+"021-browser.svg";
        public const string server_5 = dirname+"022-server-5.svg";
        public const string database_2 = dirname+"023-database-2.svg";
        public const string lifesaver_1 = dirname+"024-lifesaver-1.svg";
        public const string server_4 = dirname+"025-server-4.svg";
        public const string web = dirname+"026-web.svg";
        public const string database_1 = dirname+"027-database-1.svg";
        public const string servers_7 = dirname+"028-servers-7.svg";
        public const string https = dirname+"029-https.svg";
        public const string ssl_certificate = dirname+"030-ssl-certificate.svg";
        public const string servers_6 = dirname+"031-servers-6.svg";
        public const string server_3 = dirname+"032-server-3.svg";
        public const string lifesaver = dirname+"033-lifesaver.svg";
        public const string server_2 = dirname+"034-server-2.svg";
        public const string tech_support = dirname+"035-tech-support.svg";
        public const string globe_1 = dirname+"036-globe-1.svg";
        public const string database = dirname+"037-database.svg";
        public const string server_1 = dirname+"038-server-1.svg";
        public const string servers_5 = dirname+"039-servers-5.svg";
        public const string server = dirname+"040-server.svg";
        public const string computer = dirname+"041-computer.svg";
        public const string servers_4 = dirname+"042-servers-4.svg";
        public const string servers_3 = dirname+"043-servers-3.svg";
        public const string globe = dirname+"044-globe.svg";
        public const string hosting_1 = dirname+"045-hosting-1.svg";
        public const string help = dirname+"046-help.svg";
        public const string servers_2 = dirname+"047-servers-2.svg";
        public const string hosting = dirname+"048-hosting.svg";
        public const string servers_1 = dirname+"049-servers-1.svg";
        public const string servers = dirname+"050-servers.svg";
        /// <summary>
        /// Unnumbered files start here; their identifiers drop the hyphen instead of turning it
        /// into an underscore, so analytics-1.svg becomes analytics1.
        /// </summary>
        public const string analytics = dirname+"analytics.svg";
        public const string analytics1 = dirname+"analytics-1.svg";
        /// <summary>
        /// browser already names 021-browser.svg, so browser.svg gets browser2, while browser-1.svg
        /// keeps the 1 from its file name; the 2 comes from no file name.
        /// </summary>
        public const string browser2 = dirname+"browser.svg";
        public const string browser1 = dirname+"browser-1.svg";
        /// <summary>
        /// calendar1 points to calendar.svg, not to a calendar-1 file, because calendar already
        /// names 014-calendar.svg.
        /// </summary>
        public const string calendar1 = dirname+"calendar.svg";
        public const string chess = dirname+"chess.svg";
        public const string clock = dirname+"clock.svg";
        public const string diamond = dirname+"diamond.svg";
        public const string email = dirname+"email.svg";
        public const string eye = dirname+"eye.svg";
        public const string flag = dirname+"flag.svg";
        public const string goal = dirname+"goal.svg";
        public const string growth = dirname+"growth.svg";
        /// <summary>
        /// Multi-word names lose their hyphens entirely, so hierarchical-structure.svg becomes
        /// hierarchicalstructure; lightbulb, piechart, playbutton, speechbubble, testtube and
        /// webdesign follow the same rule.
        /// </summary>
        public const string hierarchicalstructure = dirname+"hierarchical-structure.svg";
        public const string idea = dirname+"idea.svg";
        public const string idea1 = dirname+"idea-1.svg";
        public const string key = dirname+"key.svg";
        public const string lightbulb = dirname+"light-bulb.svg";
        public const string magnet = dirname+"magnet.svg";
        public const string map = dirname+"map.svg";
        public const string networking = dirname+"networking.svg";
        public const string networking1 = dirname+"networking-1.svg";
        public const string panel = dirname+"panel.svg";
        public const string piechart = dirname+"pie-chart.svg";
        public const string placeholder = dirname+"placeholder.svg";
        public const string playbutton = dirname+"play-button.svg";
        public const string podium = dirname+"podium.svg";
        public const string profits = dirname+"profits.svg";
        public const string profits1 = dirname+"profits-1.svg";
        public const string profits2 = dirname+"profits-2.svg";
        public const string profits3 = dirname+"profits-3.svg";
        public const string screen = dirname+"screen.svg";
        public const string settings = dirname+"settings.svg";
        public const string settings1 = dirname+"settings-1.svg";
        public const string shop = dirname+"shop.svg";
        public const string smartphone = dirname+"smartphone.svg";
        public const string smartphone1 = dirname+"smartphone-1.svg";
        public const string smartphone2 = dirname+"smartphone-2.svg";
        public const string smartphone3 = dirname+"smartphone-3.svg";
        public const string smartphone4 = dirname+"smartphone-4.svg";
        public const string speechbubble = dirname+"speech-bubble.svg";
        public const string speedometer = dirname+"speedometer.svg";
        public const string startup = dirname+"startup.svg";
        public const string startup1 = dirname+"startup-1.svg";
        public const string startup2 = dirname+"startup-2.svg";
        public const string startup3 = dirname+"startup-3.svg";
        public const string startup4 = dirname+"startup-4.svg";
        public const string strategy = dirname+"strategy.svg";
        public const string sun = dirname+"sun.svg";
        public const string sun1 = dirname+"sun-1.svg";
        public const string target = dirname+"target.svg";
        public const string target1 = dirname+"target-1.svg";
        public const string target2 = dirname+"target-2.svg";
        public const string telescope = dirname+"telescope.svg";
        public const string testtube = dirname+"test-tube.svg";
        public const string trophy = dirname+"trophy.svg";
        public const string trophy1 = dirname+"trophy-1.svg";
        public const string webdesign = dirname+"web-design.svg";
        public const string worldwide = dirname+"worldwide.svg";
        public const string worldwide1 = dirname+"worldwide-1.svg";

        public override string GetName => "Web hosting";
        public override string GetDescription => "Web hosting icon Set";
        /// <summary>
        /// Resolves to the prefixed path OzIcon_web_hosting/048-hosting.svg, not to a bare file
        /// name.
        /// </summary>
        public override string GetIcon => hosting;
        /// <summary>
        /// Returns 0, like the tech support set and OzFrameworkResource.Order, so Order alone does
        /// not separate the two icon sets.
        /// </summary>
        public override int Order => 0;
    }
}
