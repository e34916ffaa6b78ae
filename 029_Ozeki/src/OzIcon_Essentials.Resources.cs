/*
 * Maps icon names to relative paths of SVG files in one folder, and describes that icon set
 * through overrides of OzIconResource. Every public constant joins the private dirname prefix to a
 * file name. The compiler folds each one into a single literal such as
 * "OzIcon_Essentials/albums.svg", so callers can name an icon by constant instead of spelling out
 * its path. The constants form two groups that share the same folder, and a few names in different
 * groups resolve to the same file. The four overridden properties return fixed values: a name, a
 * description, the path of one of the set's own icons, and an order of 0.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// https://www.flaticon.com/packs/bold-user-interface-7
    /// </summary>
    public class OzIcon_Essentials : OzIconResource
    {
        /// <summary>
        /// Folder prefix shared by every path in the class. The trailing slash matters because each
        /// constant joins it to the file name by plain string concatenation, which adds no
        /// separator. "OzIcon_Essentials/" + "albums.svg" gives "OzIcon_Essentials/albums.svg", but
        /// without the slash the result would be "OzIcon_Essentialsalbums.svg". It has no access
        /// modifier, so it is private, and outside code sees only the finished paths.
        /// </summary>
        const string dirname = "OzIcon_Essentials/";

        /// <summary>
        /// Each public constant is a compile-time string built from dirname and a file name. C#
        /// copies const values into every assembly that reads them, so a changed path reaches
        /// another assembly only after that assembly is rebuilt. In this first group, names usually
        /// follow the file name with hyphens turned into underscores, as alarm-clock-1.svg becomes
        /// alarm_clock_1. Several entries below break that pattern, so read the string rather than
        /// the name when mapping a constant to a file.
        /// </summary>
        public const String alarm_clock_1 = dirname + "alarm-clock-1.svg";
        public const String albums = dirname + "albums.svg";
        public const String app = dirname + "app.svg";
        public const String archive = dirname + "archive.svg";
        public const String archive_1 = dirname + "archive-1.svg";
        public const String archive_2 = dirname + "archive-2.svg";
        public const String archive_3 = dirname + "archive-3.svg";
        public const String attachment = dirname + "attachment.svg";
        public const String back = dirname + "back.svg";
        /// <summary>
        /// battery through battery_9 are ten files whose name suffixes match their file numbers,
        /// and the bare name gives the unnumbered file. Most numbered runs in this group follow
        /// that rule; the exceptions are noted where they occur.
        /// </summary>
        public const String battery = dirname + "battery.svg";
        public const String battery_1 = dirname + "battery-1.svg";
        public const String battery_2 = dirname + "battery-2.svg";
        public const String battery_3 = dirname + "battery-3.svg";
        public const String battery_4 = dirname + "battery-4.svg";
        public const String battery_5 = dirname + "battery-5.svg";
        public const String battery_6 = dirname + "battery-6.svg";
        public const String battery_7 = dirname + "battery-7.svg";
        public const String battery_8 = dirname + "battery-8.svg";
        public const String battery_9 = dirname + "battery-9.svg";
        public const String binoculars = dirname + "binoculars.svg";
        public const String blueprint = dirname + "blueprint.svg";
        public const String bluetooth = dirname + "bluetooth.svg";
        public const String bluetooth_1 = dirname + "bluetooth-1.svg";
        public const String bookmark = dirname + "bookmark.svg";
        public const String bookmark_1 = dirname + "bookmark-1.svg";
        /// <summary>
        /// The name ends in _1, but the path is the unnumbered briefcase.svg. No constant in the
        /// class gives briefcase-1.svg, so briefcase_1 is the only way to reach this file.
        /// </summary>
        public const String briefcase_1 = dirname + "briefcase.svg";
        public const String broken_link = dirname + "broken-link.svg";
        public const String calculator = dirname + "calculator.svg";
        public const String calculator_1 = dirname + "calculator-1.svg";
        public const String calendar = dirname + "calendar.svg";
        public const String calendar_1 = dirname + "calendar-1.svg";
        public const String calendar_2 = dirname + "calendar-2.svg";
        public const String calendar_3 = dirname + "calendar-3.svg";
        public const String calendar_4 = dirname + "calendar-4.svg";
        public const String calendar_5 = dirname + "calendar-5.svg";
        public const String calendar_6 = dirname + "calendar-6.svg";
        public const String calendar_7 = dirname + "calendar-7.svg";
        /// <summary>
        /// Here the name suffixes run one ahead of the files: checked_1 gives checked.svg and
        /// checked_2 gives checked-1.svg. There is no constant for a checked-2.svg file.
        /// </summary>
        public const String checked_1 = dirname + "checked.svg";
        public const String checked_2 = dirname + "checked-1.svg";
        /// <summary>
        /// clock_2 gives the unnumbered clock.svg and clock_1 gives clock-1.svg, so the numbers in
        /// these two names do not follow the file order.
        /// </summary>
        public const String clock_2 = dirname + "clock.svg";
        public const String clock_1 = dirname + "clock-1.svg";
        public const String close = dirname + "close.svg";
        public const String cloud_1 = dirname + "cloud-1.svg";
        public const String cloud_computing = dirname + "cloud-computing.svg";
        /// <summary>
        /// This is the only file name in the class with an underscore in it,
        /// cloud-computing_cc.svg. The resulting path is OzIcon_Essentials/cloud-computing_cc.svg,
        /// and the name keeps the underscore as written.
        /// </summary>
        public const String cloud_computing_cc = dirname + "cloud-computing_cc.svg";
        public const String cloud_computing_1 = dirname + "cloud-computing-1.svg";
        public const String cloud_computing_2 = dirname + "cloud-computing-2.svg";
        public const String cloud_computing_3 = dirname + "cloud-computing-3.svg";
        public const String cloud_computing_4 = dirname + "cloud-computing-4.svg";
        public const String cloud_computing_5 = dirname + "cloud-computing-5.svg";
        public const String command = dirname + "command.svg";
        public const String compact_disc = dirname + "compact-disc.svg";
        public const String compact_disc_1 = dirname + "compact-disc-1.svg";
        public const String compact_disc_2 = dirname + "compact-disc-2.svg";
        public const String compass = dirname + "compass.svg";
        public const String compose = dirname + "compose.svg";
        public const String controls = dirname + "controls.svg";
        public const String controls_1 = dirname + "controls-1.svg";
        public const String controls_2 = dirname + "controls-2.svg";
        public const String controls_3 = dirname + "controls-3.svg";
        public const String controls_4 = dirname + "controls-4.svg";
        public const String controls_5 = dirname + "controls-5.svg";
        public const String controls_6 = dirname + "controls-6.svg";
        public const String controls_7 = dirname + "controls-7.svg";
        public const String controls_8 = dirname + "controls-8.svg";
        public const String controls_9 = dirname + "controls-9.svg";
        public const String database = dirname + "database.svg";
        public const String database_1 = dirname + "database-1.svg";
        public const String database_2 = dirname + "database-2.svg";
        public const String database_3 = dirname + "database-3.svg";
        public const String diamond = dirname + "diamond.svg";
        public const String diploma = dirname + "diploma.svg";
        public const String dislike = dirname + "dislike.svg";
        public const String dislike_1 = dirname + "dislike-1.svg";
        public const String divide = dirname + "divide.svg";
        public const String divide_1 = dirname + "divide-1.svg";
        public const String division = dirname + "division.svg";
        public const String document = dirname + "document.svg";
        public const String download = dirname + "download.svg";
        /// <summary>
        /// edit_2 is declared before edit_1, but each matches its own file number. The unnumbered
        /// edit.svg, edit-3.svg and edit-4.svg are reached through the second group, under edit,
        /// edit3 and edit4.
        /// </summary>
        public const String edit_2 = dirname + "edit-2.svg";
        public const String edit_1 = dirname + "edit-1.svg";
        public const String eject = dirname + "eject.svg";
        public const String eject_1 = dirname + "eject-1.svg";
        public const String equal = dirname + "equal.svg";
        public const String equal_1 = dirname + "equal-1.svg";
        public const String equal_2 = dirname + "equal-2.svg";
        public const String error = dirname + "error.svg";
        public const String exit = dirname + "exit.svg";
        public const String exit_1 = dirname + "exit-1.svg";
        public const String exit_2 = dirname + "exit-2.svg";
        public const String eyeglasses = dirname + "eyeglasses.svg";
        public const String fast_forward = dirname + "fast-forward.svg";
        public const String fast_forward_1 = dirname + "fast-forward-1.svg";
        public const String fax = dirname + "fax.svg";
        public const String file = dirname + "file.svg";
        public const String file_1 = dirname + "file-1.svg";
        public const String file_2 = dirname + "file-2.svg";
        public const String film = dirname + "film.svg";
        public const String fingerprint = dirname + "fingerprint.svg";
        public const String flag = dirname + "flag.svg";
        public const String flag_1 = dirname + "flag-1.svg";
        public const String flag_2 = dirname + "flag-2.svg";
        public const String flag_3 = dirname + "flag-3.svg";
        public const String flag_4 = dirname + "flag-4.svg";
        public const String focus = dirname + "focus.svg";
        public const String folder = dirname + "folder.svg";
        public const String folder_1 = dirname + "folder-1.svg";
        public const String folder_2 = dirname + "folder-2.svg";
        public const String folder_3 = dirname + "folder-3.svg";
        public const String folder_4 = dirname + "folder-4.svg";
        public const String folder_5 = dirname + "folder-5.svg";
        public const String folder_6 = dirname + "folder-6.svg";
        public const String folder_7 = dirname + "folder-7.svg";
        public const String folder_8 = dirname + "folder-8.svg";
        public const String folder_9 = dirname + "folder-9.svg";
        /// <summary>
        /// The folder run spans folder.svg through folder-19.svg, twenty files, and each name
        /// suffix equals its file number.
        /// </summary>
        public const String folder_10 = dirname + "folder-10.svg";
        public const String folder_11 = dirname + "folder-11.svg";
        public const String folder_12 = dirname + "folder-12.svg";
        public const String folder_13 = dirname + "folder-13.svg";
        public const String folder_14 = dirname + "folder-14.svg";
        public const String folder_15 = dirname + "folder-15.svg";
        public const String folder_16 = dirname + "folder-16.svg";
        public const String folder_17 = dirname + "folder-17.svg";
        public const String folder_18 = dirname + "folder-18.svg";
        public const String folder_19 = dirname + "folder-19.svg";
        public const String forbidden = dirname + "forbidden.svg";
        public const String funnel = dirname + "funnel.svg";
        public const String garbage = dirname + "garbage.svg";
        public const String garbage_1 = dirname + "garbage-1.svg";
        public const String garbage_2 = dirname + "garbage-2.svg";
        public const String gift = dirname + "gift.svg";
        public const String help = dirname + "help.svg";
        public const String hide = dirname + "hide.svg";
        public const String hold = dirname + "hold.svg";
        /// <summary>
        /// home_3 gives the unnumbered home.svg, while home_1 and home_2 match their numbers. No
        /// constant in the class gives a home-3.svg path. house just below is a separate file.
        /// </summary>
        public const String home_3 = dirname + "home.svg";
        public const String home_1 = dirname + "home-1.svg";
        public const String home_2 = dirname + "home-2.svg";
        public const String hourglass = dirname + "hourglass.svg";
        public const String hourglass_1 = dirname + "hourglass-1.svg";
        public const String hourglass_2 = dirname + "hourglass-2.svg";
        public const String hourglass_3 = dirname + "hourglass-3.svg";
        public const String house = dirname + "house.svg";
        public const String id_card = dirname + "id-card.svg";
        public const String id_card_1 = dirname + "id-card-1.svg";
        public const String id_card_2 = dirname + "id-card-2.svg";
        public const String id_card_3 = dirname + "id-card-3.svg";
        public const String id_card_4 = dirname + "id-card-4.svg";
        public const String id_card_5 = dirname + "id-card-5.svg";
        public const String idea = dirname + "idea.svg";
        public const String incoming = dirname + "incoming.svg";
        public const String infinity = dirname + "infinity.svg";
        public const String info = dirname + "info.svg";
        public const String internet = dirname + "internet.svg";
        public const String key_1 = dirname + "key-1.svg";
        public const String lamp = dirname + "lamp.svg";
        public const String layers_2 = dirname + "layers-2.svg";
        public const String layers_1 = dirname + "layers-1.svg";
        public const String like = dirname + "like.svg";
        public const String like_1 = dirname + "like-1.svg";
        public const String like_2 = dirname + "like-2.svg";
        /// <summary>
        /// link_1 gives the unnumbered link.svg, not link-1.svg. broken_link and unlink elsewhere
        /// in the group are separate files.
        /// </summary>
        public const String link_1 = dirname + "link.svg";
        public const String list = dirname + "list.svg";
        public const String list_1 = dirname + "list-1.svg";
        /// <summary>
        /// lock_2 gives the unnumbered lock.svg and lock_1 gives lock-1.svg. The locked run that
        /// follows is a different set of files, locked.svg through locked-6.svg, with matching
        /// suffixes.
        /// </summary>
        public const String lock_2 = dirname + "lock.svg";
        public const String lock_1 = dirname + "lock-1.svg";
        public const String locked = dirname + "locked.svg";
        public const String locked_1 = dirname + "locked-1.svg";
        public const String locked_2 = dirname + "locked-2.svg";
        public const String locked_3 = dirname + "locked-3.svg";
        public const String locked_4 = dirname + "locked-4.svg";
        public const String locked_5 = dirname + "locked-5.svg";
        public const String locked_6 = dirname + "locked-6.svg";
        public const String login = dirname + "login.svg";
        /// <summary>
        /// magic_wand_1 gives the unnumbered magic-wand.svg. magicwand in the second group holds
        /// the identical string, so both names load one file.
        /// </summary>
        public const String magic_wand_1 = dirname + "magic-wand.svg";
        /// <summary>
        /// magnet_3 gives the unnumbered magnet.svg; magnet_1 and magnet_2 match their numbers.
        /// </summary>
        public const String magnet_3 = dirname + "magnet.svg";
        public const String magnet_1 = dirname + "magnet-1.svg";
        public const String magnet_2 = dirname + "magnet-2.svg";
        public const String map = dirname + "map.svg";
        public const String map_1 = dirname + "map-1.svg";
        public const String map_2 = dirname + "map-2.svg";
        public const String map_location = dirname + "map-location.svg";
        /// <summary>
        /// megaphone_2 and microphone_2 are listed before their _1 partners, but each matches its
        /// own file. Neither run has an unnumbered entry.
        /// </summary>
        public const String megaphone_2 = dirname + "megaphone-2.svg";
        public const String megaphone_1 = dirname + "megaphone-1.svg";
        public const String menu = dirname + "menu.svg";
        public const String menu_1 = dirname + "menu-1.svg";
        public const String menu_2 = dirname + "menu-2.svg";
        public const String menu_3 = dirname + "menu-3.svg";
        public const String menu_4 = dirname + "menu-4.svg";
        public const String microphone_2 = dirname + "microphone-2.svg";
        public const String microphone_1 = dirname + "microphone-1.svg";
        public const String minus = dirname + "minus.svg";
        public const String minus_1 = dirname + "minus-1.svg";
        public const String more = dirname + "more.svg";
        public const String more_1 = dirname + "more-1.svg";
        public const String more_2 = dirname + "more-2.svg";
        public const String multiply = dirname + "multiply.svg";
        public const String multiply_1 = dirname + "multiply-1.svg";
        public const String music_player = dirname + "music-player.svg";
        public const String music_player_1 = dirname + "music-player-1.svg";
        public const String music_player_2 = dirname + "music-player-2.svg";
        public const String music_player_3 = dirname + "music-player-3.svg";
        public const String mute = dirname + "mute.svg";
        public const String muted = dirname + "muted.svg";
        public const String navigation = dirname + "navigation.svg";
        public const String navigation_1 = dirname + "navigation-1.svg";
        public const String network = dirname + "network.svg";
        public const String newspaper = dirname + "newspaper.svg";
        public const String next = dirname + "next.svg";
        public const String note = dirname + "note.svg";
        public const String notebook = dirname + "notebook.svg";
        public const String notebook_1 = dirname + "notebook-1.svg";
        /// <summary>
        /// notebook_6 gives notebook-2.svg. No constant is named notebook_2 and none gives
        /// notebook-6.svg, so a caller who wants the file numbered 2 must use notebook_6.
        /// </summary>
        public const String notebook_6 = dirname + "notebook-2.svg";
        public const String notebook_3 = dirname + "notebook-3.svg";
        public const String notebook_4 = dirname + "notebook-4.svg";
        public const String notebook_5 = dirname + "notebook-5.svg";
        public const String notepad = dirname + "notepad.svg";
        public const String notepad_1 = dirname + "notepad-1.svg";
        public const String notepad_2 = dirname + "notepad-2.svg";
        public const String notification = dirname + "notification.svg";
        public const String paper_plane = dirname + "paper-plane.svg";
        public const String paper_plane_1 = dirname + "paper-plane-1.svg";
        public const String pause = dirname + "pause.svg";
        public const String pause_1 = dirname + "pause-1.svg";
        public const String percent = dirname + "percent.svg";
        public const String percent_1 = dirname + "percent-1.svg";
        public const String perspective = dirname + "perspective.svg";
        public const String photo_camera = dirname + "photo-camera.svg";
        public const String photo_camera_1 = dirname + "photo-camera-1.svg";
        public const String photos = dirname + "photos.svg";
        public const String picture = dirname + "picture.svg";
        public const String picture_1 = dirname + "picture-1.svg";
        public const String picture_2 = dirname + "picture-2.svg";
        public const String pin = dirname + "pin.svg";
        public const String placeholder = dirname + "placeholder.svg";
        public const String placeholder_1 = dirname + "placeholder-1.svg";
        public const String placeholder_2 = dirname + "placeholder-2.svg";
        public const String placeholder_3 = dirname + "placeholder-3.svg";
        public const String placeholders = dirname + "placeholders.svg";
        public const String play_button = dirname + "play-button.svg";
        public const String play_button_1 = dirname + "play-button-1.svg";
        public const String plus = dirname + "plus.svg";
        public const String power = dirname + "power.svg";
        public const String previous = dirname + "previous.svg";
        public const String price_tag = dirname + "price-tag.svg";
        public const String print = dirname + "print.svg";
        public const String push_pin = dirname + "push-pin.svg";
        public const String radar = dirname + "radar.svg";
        public const String reading = dirname + "reading.svg";
        public const String record = dirname + "record.svg";
        public const String repeat = dirname + "repeat.svg";
        public const String repeat_1 = dirname + "repeat-1.svg";
        public const String restart = dirname + "restart.svg";
        public const String resume = dirname + "resume.svg";
        public const String rewind = dirname + "rewind.svg";
        public const String rewind_1 = dirname + "rewind-1.svg";
        public const String route = dirname + "route.svg";
        public const String save = dirname + "save.svg";
        public const String search = dirname + "search.svg";
        public const String search_1 = dirname + "search-1.svg";
        public const String send = dirname + "send.svg";
        /// <summary>
        /// server_4 gives the unnumbered server.svg; server_1 to server_3 match their numbers.
        /// </summary>
        public const String server_4 = dirname + "server.svg";
        public const String server_1 = dirname + "server-1.svg";
        public const String server_2 = dirname + "server-2.svg";
        public const String server_3 = dirname + "server-3.svg";
        /// <summary>
        /// settings_10 gives the unnumbered settings.svg. The second group's settings constant
        /// holds the same string, so the two names are interchangeable, and replacing that one file
        /// changes what both of them show.
        /// </summary>
        public const String settings_10 = dirname + "settings.svg";
        public const String settings_1 = dirname + "settings-1.svg";
        public const String settings_2 = dirname + "settings-2.svg";
        public const String settings_3 = dirname + "settings-3.svg";
        public const String settings_4 = dirname + "settings-4.svg";
        public const String settings_5 = dirname + "settings-5.svg";
        public const String settings_6 = dirname + "settings-6.svg";
        public const String settings_7 = dirname + "settings-7.svg";
        public const String settings_8 = dirname + "settings-8.svg";
        public const String settings_9 = dirname + "settings-9.svg";
        public const String share = dirname + "share.svg";
        public const String share_1 = dirname + "share-1.svg";
        public const String share_2 = dirname + "share-2.svg";
        public const String shuffle = dirname + "shuffle.svg";
        public const String shuffle_1 = dirname + "shuffle-1.svg";
        public const String shutdown = dirname + "shutdown.svg";
        public const String sign = dirname + "sign.svg";
        public const String sign_1 = dirname + "sign-1.svg";
        public const String skip = dirname + "skip.svg";
        /// <summary>
        /// The smartphone run covers smartphone.svg and smartphone-1.svg through smartphone-11.svg,
        /// twelve files with matching suffixes. smartphone1 in the second group is the unnumbered
        /// file, not smartphone-1.svg.
        /// </summary>
        public const String smartphone = dirname + "smartphone.svg";
        public const String smartphone_1 = dirname + "smartphone-1.svg";
        public const String smartphone_2 = dirname + "smartphone-2.svg";
        public const String smartphone_3 = dirname + "smartphone-3.svg";
        public const String smartphone_4 = dirname + "smartphone-4.svg";
        public const String smartphone_5 = dirname + "smartphone-5.svg";
        public const String smartphone_6 = dirname + "smartphone-6.svg";
        public const String smartphone_7 = dirname + "smartphone-7.svg";
        public const String smartphone_8 = dirname + "smartphone-8.svg";
        public const String smartphone_9 = dirname + "smartphone-9.svg";
        public const String smartphone_10 = dirname + "smartphone-10.svg";
        public const String smartphone_11 = dirname + "smartphone-11.svg";
        /// <summary>
        /// speaker_9 comes first in its run but gives speaker-9.svg. The run has no unnumbered
        /// speaker.svg entry.
        /// </summary>
        public const String speaker_9 = dirname + "speaker-9.svg";
        public const String speaker_1 = dirname + "speaker-1.svg";
        public const String speaker_2 = dirname + "speaker-2.svg";
        public const String speaker_3 = dirname + "speaker-3.svg";
        public const String speaker_4 = dirname + "speaker-4.svg";
        public const String speaker_5 = dirname + "speaker-5.svg";
        public const String speaker_6 = dirname + "speaker-6.svg";
        public const String speaker_7 = dirname + "speaker-7.svg";
        public const String speaker_8 = dirname + "speaker-8.svg";
        public const String spotlight = dirname + "spotlight.svg";
        public const String star = dirname + "star.svg";
        public const String star_1 = dirname + "star-1.svg";
        public const String stop = dirname + "stop.svg";
        public const String stop_1 = dirname + "stop-1.svg";
        public const String stopwatch = dirname + "stopwatch.svg";
        public const String stopwatch_1 = dirname + "stopwatch-1.svg";
        public const String stopwatch_2 = dirname + "stopwatch-2.svg";
        public const String stopwatch_3 = dirname + "stopwatch-3.svg";
        public const String stopwatch_4 = dirname + "stopwatch-4.svg";
        public const String street = dirname + "street.svg";
        public const String street_1 = dirname + "street-1.svg";
        public const String substract = dirname + "substract.svg";
        public const String substract_1 = dirname + "substract-1.svg";
        public const String success = dirname + "success.svg";
        /// <summary>
        /// switch_8 gives the unnumbered switch.svg, and switch_1 through switch_7 give
        /// switch-1.svg through switch-7.svg.
        /// </summary>
        public const String switch_8 = dirname + "switch.svg";
        public const String switch_1 = dirname + "switch-1.svg";
        public const String switch_2 = dirname + "switch-2.svg";
        public const String switch_3 = dirname + "switch-3.svg";
        public const String switch_4 = dirname + "switch-4.svg";
        public const String switch_5 = dirname + "switch-5.svg";
        public const String switch_6 = dirname + "switch-6.svg";
        public const String switch_7 = dirname + "switch-7.svg";
        public const String tabs = dirname + "tabs.svg";
        public const String tabs_1 = dirname + "tabs-1.svg";
        /// <summary>
        /// target_1, and umbrella_1 a few entries below, both give unnumbered files: target.svg and
        /// umbrella.svg.
        /// </summary>
        public const String target_1 = dirname + "target.svg";
        public const String television = dirname + "television.svg";
        public const String television_1 = dirname + "television-1.svg";
        public const String time = dirname + "time.svg";
        public const String trash = dirname + "trash.svg";
        public const String umbrella_1 = dirname + "umbrella.svg";
        public const String unlink = dirname + "unlink.svg";
        public const String unlocked = dirname + "unlocked.svg";
        public const String unlocked_1 = dirname + "unlocked-1.svg";
        public const String unlocked_2 = dirname + "unlocked-2.svg";
        public const String upload = dirname + "upload.svg";
        /// <summary>
        /// This name is use_8, not part of the user_ run, and it gives the unnumbered user.svg.
        /// user_1 to user_7 give user-1.svg to user-7.svg.
        /// </summary>
        public const String use_8 = dirname + "user.svg";
        public const String user_1 = dirname + "user-1.svg";
        public const String user_2 = dirname + "user-2.svg";
        public const String user_3 = dirname + "user-3.svg";
        public const String user_4 = dirname + "user-4.svg";
        public const String user_5 = dirname + "user-5.svg";
        public const String user_6 = dirname + "user-6.svg";
        public const String user_7 = dirname + "user-7.svg";
        public const String users = dirname + "users.svg";
        public const String users_1 = dirname + "users-1.svg";
        public const String video_camera = dirname + "video-camera.svg";
        public const String video_camera_1 = dirname + "video-camera-1.svg";
        public const String video_player = dirname + "video-player.svg";
        public const String video_player_1 = dirname + "video-player-1.svg";
        public const String video_player_2 = dirname + "video-player-2.svg";
        public const String view = dirname + "view.svg";
        public const String view_1 = dirname + "view-1.svg";
        public const String view_2 = dirname + "view-2.svg";
        public const String volume_control = dirname + "volume-control.svg";
        public const String volume_control_1 = dirname + "volume-control-1.svg";
        public const String warning = dirname + "warning.svg";
        /// <summary>
        /// wifi_2 is listed before wifi_1, and each matches its own file; there is no unnumbered
        /// wifi.svg entry. The windows run below likewise starts with windows_5 and has no
        /// unnumbered file.
        /// </summary>
        public const String wifi_2 = dirname + "wifi-2.svg";
        public const String wifi_1 = dirname + "wifi-1.svg";
        /// <summary>
        /// GetIcon returns this constant, so changing its string changes the icon shown for the
        /// whole set. If this constant is removed, GetIcon will not compile until it names another
        /// constant.
        /// </summary>
        public const String windows_5 = dirname + "windows-5.svg";
        public const String windows_1 = dirname + "windows-1.svg";
        public const String windows_2 = dirname + "windows-2.svg";
        public const String windows_3 = dirname + "windows-3.svg";
        public const String windows_4 = dirname + "windows-4.svg";
        public const String wireless_internet = dirname + "wireless-internet.svg";
        public const String worldwide = dirname + "worldwide.svg";
        public const String worldwide_1 = dirname + "worldwide-1.svg";
        public const String zoom_in = dirname + "zoom-in.svg";
        public const String zoom_out = dirname + "zoom-out.svg";

        /// <summary>
        /// https://www.flaticon.com/packs/draw-icons
        /// </summary>

        public const String add_4 = dirname + "add-4.svg";
        /// <summary>
        /// The second group uses the same dirname as the first, so its files sit in the same
        /// folder. A file name that appears in both groups is therefore one path, not two. The add
        /// run starts with add_4, but each name still matches its file number.
        /// </summary>
        public const String add_1 = dirname + "add-1.svg";
        public const String add_2 = dirname + "add-2.svg";
        public const String add_3 = dirname + "add-3.svg";
        public const String agenda = dirname + "agenda.svg";
        public const String alarm = dirname + "alarm.svg";
        public const String alarm_1 = dirname + "alarm-1.svg";
        public const String alarm_clock = dirname + "alarm-clock.svg";

        /// <summary>
        /// From here most names drop the hyphen instead of turning it into an underscore, so
        /// paint-brush.svg becomes paintbrush and canvas-1.svg becomes canvas1.
        /// </summary>
        public const String book = dirname + "book.svg";
        public const String browser = dirname + "browser.svg";
        public const String canvas = dirname + "canvas.svg";
        public const String canvas1 = dirname + "canvas-1.svg";
        /// <summary>
        /// compass1 gives the unnumbered compass.svg, the same string as compass in the first
        /// group. The 1 in the name does not point at a compass-1.svg file.
        /// </summary>
        public const String compass1 = dirname + "compass.svg";
        public const String crop = dirname + "crop.svg";
        public const String cube = dirname + "cube.svg";

        public const String designer = dirname + "designer.svg";
        public const String edit = dirname + "edit.svg";
        /// <summary>
        /// edit4 is listed before edit3, and both match their file numbers. edit just above gives
        /// the unnumbered edit.svg, so none of the three overlap the first group's edit_1 and
        /// edit_2.
        /// </summary>
        public const String edit4 = dirname + "edit-4.svg";
        public const String edit3 = dirname + "edit-3.svg";
        public const String fountainpen = dirname + "fountain-pen.svg";
        public const String glue = dirname + "glue.svg";
        public const String grid = dirname + "grid.svg";
        public const String hierarchicalstructure = dirname + "hierarchical-structure.svg";
        public const String laptop = dirname + "laptop.svg";
        /// <summary>
        /// Same string as magic_wand_1 in the first group.
        /// </summary>
        public const String magicwand = dirname + "magic-wand.svg";
        public const String marker = dirname + "marker.svg";
        public const String monitor = dirname + "monitor.svg";
        public const String mouse = dirname + "mouse.svg";
        public const String paintbrush = dirname + "paint-brush.svg";
        public const String paintbucket = dirname + "paint-bucket.svg";
        public const String paintpalette = dirname + "paint-palette.svg";
        public const String paintroller = dirname + "paint-roller.svg";
        public const String painttube = dirname + "paint-tube.svg";
        public const String pantone = dirname + "pantone.svg";
        public const String pencil = dirname + "pencil.svg";
        public const String pencil1 = dirname + "pencil-1.svg";
        public const String pencil2 = dirname + "pencil-2.svg";
        public const String pencilbox = dirname + "pencil-box.svg";
        public const String pencilcase = dirname + "pencil-case.svg";
        /// <summary>
        /// picture1 gives the unnumbered picture.svg, the same string as picture in the first
        /// group. The first group's picture_1 gives picture-1.svg, so mixing up picture1 and
        /// picture_1 loads a different file.
        /// </summary>
        public const String picture1 = dirname + "picture.svg";
        public const String protractor = dirname + "protractor.svg";
        public const String rgb = dirname + "rgb.svg";
        public const String ruler = dirname + "ruler.svg";
        public const String ruler1 = dirname + "ruler-1.svg";
        public const String scissors = dirname + "scissors.svg";
        public const String setsquare = dirname + "set-square.svg";
        public const String setsquare1 = dirname + "set-square-1.svg";
        public const String setsquare2 = dirname + "set-square-2.svg";
        /// <summary>
        /// Same string as settings_10 in the first group.
        /// </summary>
        public const String settings = dirname + "settings.svg";
        public const String sharpener = dirname + "sharpener.svg";
        /// <summary>
        /// smartphone1 gives the unnumbered smartphone.svg, the same as smartphone, while
        /// smartphone_1 gives smartphone-1.svg. The two names look alike but resolve to different
        /// files.
        /// </summary>
        public const String smartphone1 = dirname + "smartphone.svg";
        public const String spraypaint = dirname + "spray-paint.svg";
        public const String tablet = dirname + "tablet.svg";
        public const String tablet1 = dirname + "tablet-1.svg";
        /// <summary>
        /// The vector run spans vector.svg through vector-12.svg, thirteen files, and each name
        /// suffix matches its file number.
        /// </summary>
        public const String vector = dirname + "vector.svg";
        public const String vector1 = dirname + "vector-1.svg";
        public const String vector2 = dirname + "vector-2.svg";
        public const String vector3 = dirname + "vector-3.svg";
        public const String vector4 = dirname + "vector-4.svg";
        public const String vector5 = dirname + "vector-5.svg";
        public const String vector6 = dirname + "vector-6.svg";
        public const String vector7 = dirname + "vector-7.svg";
        public const String vector8 = dirname + "vector-8.svg";
        public const String vector9 = dirname + "vector-9.svg";
        public const String vector10 = dirname + "vector-10.svg";
        public const String vector11 = dirname + "vector-11.svg";
        public const String vector12 = dirname + "vector-12.svg";
        /// <summary>
        /// Last path constant. The members that follow override OzIconResource and read nothing but
        /// constants of this class.
        /// </summary>
        public const String webdesign = dirname + "web-design.svg";


        /// <summary>
        /// A property, though named like a method, so callers read it without parentheses. It
        /// returns the fixed label Essentials. The class holds no fields beyond constants, so every
        /// instance reports the same value.
        /// </summary>
        public override string GetName
        {
            get { return "Essentials"; }
        }

        /// <summary>
        /// Returns a fixed descriptive text. Like GetName, it reads no state, so every instance
        /// gives the same string.
        /// </summary>
        public override string GetDescription
        {
            get { return "FlatIcon Essential icon Set"; }
        }

        /// <summary>
        /// Returns the path held by windows_5, that is OzIcon_Essentials/windows-5.svg. The set is
        /// therefore represented by one of its own files rather than a separate image.
        /// </summary>
        public override string GetIcon
        {
            get { return windows_5; }
        }

        /// <summary>
        /// Returns the fixed integer 0 for every instance. Nothing in this class reads Order
        /// itself.
        /// </summary>
        public override int Order
        {
            get { return 0; }
        }
    }

}
