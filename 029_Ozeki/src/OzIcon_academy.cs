/*
 * Maps readable constant names to relative SVG paths inside the OzIcon_academy folder, and
 * overrides four descriptive members inherited through OzIconResource. Each path is built at
 * compile time by prefixing a file name with the private folder constant, so callers can pass a
 * constant such as OzIcon_academy.book instead of typing the path. The numbered file names form
 * two runs, 001 to 050 and then 001 to 036, so a number prefix alone does not identify a file.
 */
namespace Ozeki
{
    public class OzIcon_academy : OzIconResource
    {
        /// <summary>
        /// Ends in a slash so concatenation yields complete paths, for example "OzIcon_academy/" +
        /// "005-book.svg" = "OzIcon_academy/005-book.svg". Being private, it is reachable only
        /// through the full paths below, and editing it moves every path in this class at once.
        /// </summary>
        private const string dirname = "OzIcon_academy/";
        /// <summary>
        /// A public const value is copied into any code that reads it at compile time, so changing
        /// a path here takes effect in other assemblies only after they are rebuilt.
        /// </summary>
        public const string diploma = dirname+"001-diploma.svg";
        public const string student = dirname+"002-student.svg";
        public const string school = dirname+"003-school.svg";
        public const string teacher = dirname+"004-teacher.svg";
        public const string book = dirname+"005-book.svg";
        public const string biology = dirname+"006-biology.svg";
        public const string law = dirname+"007-law.svg";
        public const string chemistry = dirname+"008-chemistry.svg";
        public const string military = dirname+"009-military.svg";
        public const string history = dirname+"010-history.svg";
        public const string pharmacy = dirname+"011-pharmacy.svg";
        public const string physics = dirname+"012-physics.svg";
        public const string geography = dirname+"013-geography.svg";
        public const string agriculture = dirname+"014-agriculture.svg";
        public const string politics = dirname+"015-politics.svg";
        public const string economy = dirname+"016-economy.svg";
        public const string consulting = dirname+"017-consulting.svg";
        public const string sports = dirname+"018-sports.svg";
        public const string sociology = dirname+"019-sociology.svg";
        public const string philosophy = dirname+"020-philosophy.svg";
        public const string exam = dirname+"021-exam.svg";
        /// <summary>
        /// A name already used earlier gets a _1 suffix because two members cannot share an
        /// identifier. The value still points at a different file: 022-student.svg here, rather
        /// than 002-student.svg.
        /// </summary>
        public const string student_1 = dirname+"022-student.svg";
        public const string ebook = dirname+"023-ebook.svg";
        public const string computer = dirname+"024-computer.svg";
        public const string library = dirname+"025-library.svg";
        public const string trophy = dirname+"026-trophy.svg";
        public const string stationery = dirname+"027-stationery.svg";
        public const string seminar = dirname+"028-seminar.svg";
        public const string speech = dirname+"029-speech.svg";
        public const string idea = dirname+"030-idea.svg";
        public const string qa = dirname+"031-qa.svg";
        public const string mathematics = dirname+"032-mathematics.svg";
        public const string psychology = dirname+"033-psychology.svg";
        public const string art = dirname+"034-art.svg";
        public const string music = dirname+"035-music.svg";
        public const string engineering = dirname+"036-engineering.svg";
        public const string presentation = dirname+"037-presentation.svg";
        public const string laptop = dirname+"038-laptop.svg";
        public const string search = dirname+"039-search.svg";
        public const string presentation_1 = dirname+"040-presentation.svg";
        public const string schedule = dirname+"041-schedule.svg";
        public const string diploma_1 = dirname+"042-diploma.svg";
        public const string time = dirname+"043-time.svg";
        public const string note = dirname+"044-note.svg";
        public const string briefcase = dirname+"045-briefcase.svg";
        public const string mortarboard = dirname+"046-mortarboard.svg";
        public const string chess = dirname+"047-chess.svg";
        public const string questionnaire = dirname+"048-questionnaire.svg";
        public const string studying = dirname+"049-studying.svg";
        /// <summary>
        /// Identifiers cannot hold spaces or hyphens, so the space in this file name becomes an
        /// underscore in the member name.
        /// </summary>
        public const string video_tutorial = dirname+"050-video tutorial.svg";
        /// <summary>
        /// Numbering restarts at 001 here. Both 001-diploma.svg and 001-conveyor.svg sit in the
        /// same folder and differ only after the prefix, so the whole file name is what selects a
        /// file.
        /// </summary>
        public const string conveyor = dirname+"001-conveyor.svg";
        public const string plant = dirname+"002-plant.svg";
        public const string architecture = dirname+"003-architecture.svg";
        public const string paint = dirname+"004-paint.svg";
        public const string art_1 = dirname+"005-art.svg";
        public const string telescope = dirname+"006-telescope.svg";
        public const string dna = dirname+"007-dna.svg";
        public const string diagram = dirname+"008-diagram.svg";
        public const string clock = dirname+"009-clock.svg";
        public const string letter = dirname+"010-letter.svg";
        public const string computer_1 = dirname+"011-computer.svg";
        public const string dental = dirname+"012-dental.svg";
        /// <summary>
        /// The hyphen in the file name becomes an underscore in the member name. x_ray and
        /// video_camera below follow the same mapping.
        /// </summary>
        public const string piggy_bank = dirname+"013-piggy-bank.svg";
        public const string education = dirname+"014-education.svg";
        public const string engeneering = dirname+"015-engeneering.svg";
        public const string animals = dirname+"016-animals.svg";
        public const string global = dirname+"017-global.svg";
        public const string skull = dirname+"018-skull.svg";
        public const string languages = dirname+"019-languages.svg";
        public const string law_1 = dirname+"020-law.svg";
        public const string elephant = dirname+"021-elephant.svg";
        public const string video_camera = dirname+"022-video-camera.svg";
        public const string syringe = dirname+"023-syringe.svg";
        public const string cradle = dirname+"024-cradle.svg";
        public const string piano = dirname+"025-piano.svg";
        public const string medical_kit = dirname+"026-medical-kit.svg";
        public const string medicine = dirname+"027-medicine.svg";
        public const string shake_hands = dirname+"028-shake-hands.svg";
        public const string prism = dirname+"029-prism.svg";
        public const string professor = dirname+"030-professor.svg";
        public const string hand = dirname+"031-hand.svg";
        public const string robot = dirname+"032-robot.svg";
        public const string chemistry_1 = dirname+"033-chemistry.svg";
        public const string university = dirname+"034-university.svg";
        public const string dog = dirname+"035-dog.svg";
        public const string x_ray = dirname+"036-x-ray.svg";
        /// <summary>
        /// These are expression-bodied overrides that return a fixed literal on every read and hold
        /// no state.
        /// </summary>
        public override string GetName => "Academy";

        public override string GetDescription => "Academy icon Set";


        /// <summary>
        /// Reuses the diploma constant, so the set's representative icon resolves to
        /// "OzIcon_academy/001-diploma.svg". It changes along with dirname or diploma without
        /// further edits.
        /// </summary>
        public override string GetIcon => diploma;

        /// <summary>
        /// Returns 0, the same value the business and people set returns.
        /// </summary>
        public override int Order => 0;
    }
}
