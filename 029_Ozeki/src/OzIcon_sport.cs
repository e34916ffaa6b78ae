/*
 * Maps sport icon names to relative SVG paths under one folder, and reports the set's name,
 * description, representative icon and order to the OzIconResource base. The paths are public
 * const strings joined at compile time, so they work as constant expressions and are copied into
 * calling assemblies when those are built.
 */
namespace Ozeki
{
    /// <summary>
    /// Holds only constants and overrides; paths are reached statically, e.g. OzIcon_sport.tennis.
    /// </summary>
    public class OzIcon_sport: OzIconResource
    {
        /// <summary>
        /// The folder is OzIcon_Sports/, which is spelled differently from the class name and from
        /// the other set's OzIcon_social_media/. Every path below starts with this string, e.g.
        /// aikido becomes "OzIcon_Sports/aikido.svg".
        /// </summary>
        const string dirname = "OzIcon_Sports/";

        /// <summary>
        /// These files have no numeric prefix. A repeated object gets a -1 or -2 suffix in the file
        /// name and the same digit, with hyphens removed, in the identifier, as in aikido1 for
        /// aikido-1.svg.
        /// </summary>
        public const string aikido = dirname + "aikido.svg";
        public const string aikido1 = dirname + "aikido-1.svg";
        public const string americanfootball = dirname + "american-football.svg";
        public const string americanfootball1 = dirname + "american-football-1.svg";
        public const string badminton = dirname + "badminton.svg";
        public const string badminton1 = dirname + "badminton-1.svg";
        public const string ballet = dirname + "ballet.svg";
        public const string baseball = dirname + "baseball.svg";
        public const string baseballbat = dirname + "baseball-bat.svg";
        public const string basketball = dirname + "basketball.svg";
        public const string basketball1 = dirname + "basketball-1.svg";
        public const string basketballcourt = dirname + "basketball-court.svg";
        public const string basketballjersey = dirname + "basketball-jersey.svg";
        public const string basketballjersey1 = dirname + "basketball-jersey-1.svg";
        public const string billiards = dirname + "billiards.svg";
        public const string bowling = dirname + "bowling.svg";
        public const string bowling1 = dirname + "bowling-1.svg";
        public const string boxinggloves = dirname + "boxing-gloves.svg";
        public const string chronometer = dirname + "chronometer.svg";
        public const string cricket = dirname + "cricket.svg";
        public const string darts = dirname + "darts.svg";
        public const string dumbbell = dirname + "dumbbell.svg";
        public const string field = dirname + "field.svg";
        public const string footballfield = dirname + "football-field.svg";
        public const string footballjersey = dirname + "football-jersey.svg";
        public const string golf = dirname + "golf.svg";
        public const string golf1 = dirname + "golf-1.svg";
        public const string gymnastics = dirname + "gymnastics.svg";
        public const string helmet = dirname + "helmet.svg";
        public const string jumpingrope = dirname + "jumping-rope.svg";
        public const string medicineball = dirname + "medicine-ball.svg";
        public const string pingpong = dirname + "ping-pong.svg";
        public const string punchingball = dirname + "punching-ball.svg";
        public const string racing = dirname + "racing.svg";
        public const string referee = dirname + "referee.svg";
        public const string referee1 = dirname + "referee-1.svg";
        public const string rings = dirname + "rings.svg";
        public const string shirt = dirname + "shirt.svg";
        public const string shirt1 = dirname + "shirt-1.svg";
        public const string shirt2 = dirname + "shirt-2.svg";
        public const string shirt3 = dirname + "shirt-3.svg";
        public const string shirt4 = dirname + "shirt-4.svg";
        public const string shoe = dirname + "shoe.svg";
        public const string skateboard = dirname + "skateboard.svg";
        /// <summary>
        /// Shares the identifier smartphone with OzIcon_social_media, but the two constants live in
        /// different classes and point at different folders.
        /// </summary>
        public const string smartphone = dirname + "smartphone.svg";
        public const string snorkel = dirname + "snorkel.svg";
        public const string soccerball = dirname + "soccer-ball.svg";
        public const string soccerball1 = dirname + "soccer-ball-1.svg";
        public const string soccerball2 = dirname + "soccer-ball-2.svg";
        public const string soccerjersey = dirname + "soccer-jersey.svg";
        public const string soccerjersey1 = dirname + "soccer-jersey-1.svg";
        public const string sportswear = dirname + "sportswear.svg";
        public const string surf = dirname + "surf.svg";
        public const string swimsuit = dirname + "swimsuit.svg";
        public const string tennis = dirname + "tennis.svg";
        public const string tennisball = dirname + "tennis-ball.svg";
        public const string ticket = dirname + "ticket.svg";
        public const string trophy = dirname + "trophy.svg";
        public const string volleyball = dirname + "volleyball.svg";
        public const string volleyballcourt = dirname + "volleyball-court.svg";

        /// <summary>
        /// Fixed literals returned on each read.
        /// </summary>
        public override string GetName => "Sport";
        public override string GetDescription => "Sport icon Set";
        /// <summary>
        /// The representative icon is the soccerball constant, OzIcon_Sports/soccer-ball.svg.
        /// </summary>
        public override string GetIcon => soccerball;
        /// <summary>
        /// Always 0, the same as the social media set's Order.
        /// </summary>
        public override int Order => 0;
    }
}
