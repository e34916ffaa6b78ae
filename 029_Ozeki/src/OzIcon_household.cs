/*
 * Maps household icon names to relative SVG resource paths in one folder, as public string
 * constants of a class that derives from OzIconResource. Each path is fixed at compile time by
 * joining the private folder prefix with a file name, so callers get ready-made strings such as
 * OzIcon_household/armchair.svg and no code runs to build them. The class also overrides four
 * members that report a display name, a description, a representative icon path taken from the
 * same constants, and an order value of 0. None of its values change, so callers need no
 * particular order of calls.
 */
namespace Ozeki
{
    /// <summary>
    /// The class declares no instance fields. C# makes every const implicitly static, so the paths
    /// are read through the type name, as OzIcon_household.sofa. Only the four overridden
    /// properties at the end are read through an instance.
    /// </summary>
    public class OzIcon_household : OzIconResource
    {
        /// <summary>
        /// The trailing slash is needed because each constant below appends a file name to dirname
        /// with no separator. Without it the paths would read like OzIcon_householdarmchair.svg.
        /// There is no leading slash, so every result stays relative. Because this field is
        /// private, outside code sees only the finished paths and never the prefix alone.
        /// </summary>
        private const string dirname = "OzIcon_household/";
        /// <summary>
        /// Joining two constants is itself a constant expression, so the compiler folds this into
        /// the single literal OzIcon_household/air-conditioner.svg. Public const values are copied
        /// into every assembly that reads them, so a change here or to dirname reaches other
        /// assemblies only after they are rebuilt.
        /// </summary>
        public const string air_conditioner = dirname + "air-conditioner.svg";
        public const string air_conditioner_1 = dirname + "air-conditioner-1.svg";
        /// <summary>
        /// Numbered variants follow the pattern name_N to name-N.svg: armchair_3 resolves to
        /// OzIcon_household/armchair-3.svg, and so on up to armchair_7. The unnumbered field points
        /// at its own file without a suffix, not at a variant 0.
        /// </summary>
        public const string armchair = dirname + "armchair.svg";
        public const string armchair_1 = dirname + "armchair-1.svg";
        public const string armchair_2 = dirname + "armchair-2.svg";
        public const string armchair_3 = dirname + "armchair-3.svg";
        public const string armchair_4 = dirname + "armchair-4.svg";
        public const string armchair_5 = dirname + "armchair-5.svg";
        public const string armchair_6 = dirname + "armchair-6.svg";
        public const string armchair_7 = dirname + "armchair-7.svg";
        public const string bathtub = dirname + "bathtub.svg";
        public const string bathtub_1 = dirname + "bathtub-1.svg";
        public const string bathtub_2 = dirname + "bathtub-2.svg";
        public const string bed = dirname + "bed.svg";
        public const string bed_1 = dirname + "bed-1.svg";
        public const string bed_2 = dirname + "bed-2.svg";
        public const string blender = dirname + "blender.svg";
        public const string boiler = dirname + "boiler.svg";
        public const string bonsai = dirname + "bonsai.svg";
        public const string bookcase = dirname + "bookcase.svg";
        public const string bookcase_1 = dirname + "bookcase-1.svg";
        public const string bookshelf = dirname + "bookshelf.svg";
        public const string bookshelf_1 = dirname + "bookshelf-1.svg";
        public const string bookshelf_2 = dirname + "bookshelf-2.svg";
        public const string bookshelf_3 = dirname + "bookshelf-3.svg";
        public const string bookshelf_4 = dirname + "bookshelf-4.svg";
        public const string cactus = dirname + "cactus.svg";
        public const string cactus_1 = dirname + "cactus-1.svg";
        /// <summary>
        /// chair and office_chair further down are separate series that point at different files.
        /// chair_5 resolves to chair-5.svg, while office_chair_5 resolves to office-chair-5.svg.
        /// </summary>
        public const string chair = dirname + "chair.svg";
        public const string chair_1 = dirname + "chair-1.svg";
        public const string chair_2 = dirname + "chair-2.svg";
        public const string chair_3 = dirname + "chair-3.svg";
        public const string chair_4 = dirname + "chair-4.svg";
        public const string chair_5 = dirname + "chair-5.svg";
        public const string chandelier = dirname + "chandelier.svg";
        public const string chest_of_drawers = dirname + "chest-of-drawers.svg";
        public const string chest_of_drawers_1 = dirname + "chest-of-drawers-1.svg";
        public const string chest_of_drawers_2 = dirname + "chest-of-drawers-2.svg";
        public const string chest_of_drawers_3 = dirname + "chest-of-drawers-3.svg";
        public const string chest_of_drawers_4 = dirname + "chest-of-drawers-4.svg";
        public const string chest_of_drawers_5 = dirname + "chest-of-drawers-5.svg";
        public const string chest_of_drawers_6 = dirname + "chest-of-drawers-6.svg";
        public const string chest_of_drawers_7 = dirname + "chest-of-drawers-7.svg";
        public const string closet = dirname + "closet.svg";
        public const string closet_11 = dirname + "closet-1.svg";
        public const string closet_2 = dirname + "closet-2.svg";
        public const string closet_3 = dirname + "closet-3.svg";
        public const string closet_4 = dirname + "closet-4.svg";
        public const string coffee_machine = dirname + "coffee-machine.svg";
        public const string cooker = dirname + "cooker.svg";
        public const string cooler = dirname + "cooler.svg";
        /// <summary>
        /// couch and the sofa series below are independent constants with different file names.
        /// couch_1 to couch_11 and sofa_1 to sofa_18 never resolve to the same path.
        /// </summary>
        public const string couch = dirname + "couch.svg";
        public const string couch_1 = dirname + "couch-1.svg";
        public const string couch_2 = dirname + "couch-2.svg";
        public const string couch_3 = dirname + "couch-3.svg";
        public const string couch_4 = dirname + "couch-4.svg";
        public const string couch_5 = dirname + "couch-5.svg";
        public const string couch_6 = dirname + "couch-6.svg";
        public const string couch_7 = dirname + "couch-7.svg";
        public const string couch_8 = dirname + "couch-8.svg";
        public const string couch_9 = dirname + "couch-9.svg";
        public const string couch_10 = dirname + "couch-10.svg";
        public const string couch_11 = dirname + "couch-11.svg";
        public const string desk = dirname + "desk.svg";
        public const string desk_1 = dirname + "desk-1.svg";
        public const string desk_2 = dirname + "desk-2.svg";
        public const string desk_3 = dirname + "desk-3.svg";
        public const string desk_4 = dirname + "desk-4.svg";
        public const string dishwasher = dirname + "dishwasher.svg";
        public const string door = dirname + "door.svg";
        public const string door_1 = dirname + "door-1.svg";
        public const string door_2 = dirname + "door-2.svg";
        public const string door_3 = dirname + "door-3.svg";
        public const string door_4 = dirname + "door-4.svg";
        public const string door_5 = dirname + "door-5.svg";
        public const string door_6 = dirname + "door-6.svg";
        public const string dressing = dirname + "dressing.svg";
        public const string dressing_1 = dirname + "dressing-1.svg";
        public const string dressing_2 = dirname + "dressing-2.svg";
        public const string fireplace = dirname + "fireplace.svg";
        public const string fireplace_1 = dirname + "fireplace-1.svg";
        public const string fireplace_2 = dirname + "fireplace-2.svg";
        public const string fireplace_3 = dirname + "fireplace-3.svg";
        public const string flower = dirname + "flower.svg";
        public const string flower_1 = dirname + "flower-1.svg";
        public const string food_steamer = dirname + "food-steamer.svg";
        public const string fridge = dirname + "fridge.svg";
        public const string fridge_1 = dirname + "fridge-1.svg";
        public const string fridge_2 = dirname + "fridge-2.svg";
        public const string garage = dirname + "garage.svg";
        public const string hanger = dirname + "hanger.svg";
        public const string hanger_1 = dirname + "hanger-1.svg";
        public const string hanger_2 = dirname + "hanger-2.svg";
        public const string heater = dirname + "heater.svg";
        public const string hood = dirname + "hood.svg";
        public const string iron = dirname + "iron.svg";
        public const string juicer = dirname + "juicer.svg";
        public const string lamp = dirname + "lamp.svg";
        public const string lamp_1 = dirname + "lamp-1.svg";
        public const string lamp_2 = dirname + "lamp-2.svg";
        public const string lamp_3 = dirname + "lamp-3.svg";
        public const string lamp_4 = dirname + "lamp-4.svg";
        public const string lamp_5 = dirname + "lamp-5.svg";
        public const string lamp_6 = dirname + "lamp-6.svg";
        public const string lamp_7 = dirname + "lamp-7.svg";
        public const string library = dirname + "library.svg";
        /// <summary>
        /// Hyphens in file names become underscores in field names, because a C# identifier cannot
        /// contain a hyphen. For example, light_bulb_3 resolves to
        /// OzIcon_household/light-bulb-3.svg.
        /// </summary>
        public const string light_bulb = dirname + "light-bulb.svg";
        public const string light_bulb_1 = dirname + "light-bulb-1.svg";
        public const string light_bulb_2 = dirname + "light-bulb-2.svg";
        public const string light_bulb_3 = dirname + "light-bulb-3.svg";
        public const string light_bulb_4 = dirname + "light-bulb-4.svg";
        public const string light_bulb_5 = dirname + "light-bulb-5.svg";
        public const string light_bulb_6 = dirname + "light-bulb-6.svg";
        public const string light_bulb_7 = dirname + "light-bulb-7.svg";
        public const string light_bulb_8 = dirname + "light-bulb-8.svg";
        public const string light_bulb_9 = dirname + "light-bulb-9.svg";
        public const string lights = dirname + "lights.svg";
        /// <summary>
        /// livingroom and living_room below are two constants for two files that differ only by a
        /// hyphen, livingroom.svg and living-room.svg. They are not aliases. livingroom_1 and
        /// livingroom_2 continue the unhyphenated series.
        /// </summary>
        public const string livingroom = dirname + "livingroom.svg";
        public const string living_room = dirname + "living-room.svg";
        public const string livingroom_1 = dirname + "livingroom-1.svg";
        public const string livingroom_2 = dirname + "livingroom-2.svg";
        public const string meat_grinder = dirname + "meat-grinder.svg";
        public const string microwave = dirname + "microwave.svg";
        public const string microwave_1 = dirname + "microwave-1.svg";
        public const string mixer = dirname + "mixer.svg";
        public const string mixer_1 = dirname + "mixer-1.svg";
        public const string mixer_2 = dirname + "mixer-2.svg";
        public const string mixer_3 = dirname + "mixer-3.svg";
        public const string nightstand = dirname + "nightstand.svg";
        public const string nightstand_1 = dirname + "nightstand-1.svg";
        public const string nightstand_2 = dirname + "nightstand-2.svg";
        public const string office_chair = dirname + "office-chair.svg";
        public const string office_chair_1 = dirname + "office-chair-1.svg";
        public const string office_chair_2 = dirname + "office-chair-2.svg";
        public const string office_chair_3 = dirname + "office-chair-3.svg";
        public const string office_chair_4 = dirname + "office-chair-4.svg";
        public const string office_chair_5 = dirname + "office-chair-5.svg";
        public const string office_chair_6 = dirname + "office-chair-6.svg";
        public const string office_chair_7 = dirname + "office-chair-7.svg";
        public const string office_chair_8 = dirname + "office-chair-8.svg";
        public const string office_chair_9 = dirname + "office-chair-9.svg";
        public const string office_chair_10 = dirname + "office-chair-10.svg";
        public const string office_chair_11 = dirname + "office-chair-11.svg";
        public const string ottoman = dirname + "ottoman.svg";
        public const string pipe = dirname + "pipe.svg";
        public const string pipe_1 = dirname + "pipe-1.svg";
        public const string pipe_2 = dirname + "pipe-2.svg";
        public const string pipe_3 = dirname + "pipe-3.svg";
        public const string pipe_4 = dirname + "pipe-4.svg";
        public const string pipe_5 = dirname + "pipe-5.svg";
        public const string pipe_6 = dirname + "pipe-6.svg";
        public const string plant = dirname + "plant.svg";
        public const string plant_1 = dirname + "plant-1.svg";
        public const string plant_2 = dirname + "plant-2.svg";
        public const string plant_3 = dirname + "plant-3.svg";
        public const string radiator = dirname + "radiator.svg";
        public const string radiator_1 = dirname + "radiator-1.svg";
        public const string radiator_2 = dirname + "radiator-2.svg";
        public const string radiator_3 = dirname + "radiator-3.svg";
        public const string radiator_4 = dirname + "radiator-4.svg";
        public const string sandwich_maker = dirname + "sandwich-maker.svg";
        public const string sewing_machine = dirname + "sewing-machine.svg";
        public const string shower = dirname + "shower.svg";
        public const string shower_1 = dirname + "shower-1.svg";
        public const string shower_2 = dirname + "shower-2.svg";
        public const string sink = dirname + "sink.svg";
        public const string sink_1 = dirname + "sink-1.svg";
        /// <summary>
        /// sofa is the longest numbered run here, sofa_1 through sofa_18 in order. Each field
        /// suffix matches its file suffix, so sofa_12 resolves to OzIcon_household/sofa-12.svg.
        /// </summary>
        public const string sofa = dirname + "sofa.svg";
        public const string sofa_1 = dirname + "sofa-1.svg";
        public const string sofa_2 = dirname + "sofa-2.svg";
        public const string sofa_3 = dirname + "sofa-3.svg";
        public const string sofa_4 = dirname + "sofa-4.svg";
        public const string sofa_5 = dirname + "sofa-5.svg";
        public const string sofa_6 = dirname + "sofa-6.svg";
        public const string sofa_7 = dirname + "sofa-7.svg";
        public const string sofa_8 = dirname + "sofa-8.svg";
        public const string sofa_9 = dirname + "sofa-9.svg";
        public const string sofa_10 = dirname + "sofa-10.svg";
        public const string sofa_11 = dirname + "sofa-11.svg";
        public const string sofa_12 = dirname + "sofa-12.svg";
        public const string sofa_13 = dirname + "sofa-13.svg";
        public const string sofa_14 = dirname + "sofa-14.svg";
        public const string sofa_15 = dirname + "sofa-15.svg";
        public const string sofa_16 = dirname + "sofa-16.svg";
        public const string sofa_17 = dirname + "sofa-17.svg";
        public const string sofa_18 = dirname + "sofa-18.svg";
        public const string stairs = dirname + "stairs.svg";
        public const string stairs_1 = dirname + "stairs-1.svg";
        public const string stool = dirname + "stool.svg";
        public const string stool_1 = dirname + "stool-1.svg";
        public const string stool_2 = dirname + "stool-2.svg";
        public const string stove = dirname + "stove.svg";
        public const string stove_1 = dirname + "stove-1.svg";
        public const string table = dirname + "table.svg";
        public const string table_1 = dirname + "table-1.svg";
        public const string table_2 = dirname + "table-2.svg";
        public const string table_3 = dirname + "table-3.svg";
        public const string table_4 = dirname + "table-4.svg";
        public const string table_5 = dirname + "table-5.svg";
        public const string table_6 = dirname + "table-6.svg";
        public const string table_7 = dirname + "table-7.svg";
        public const string tap = dirname + "tap.svg";
        public const string television = dirname + "television.svg";
        public const string television_1 = dirname + "television-1.svg";
        public const string television_2 = dirname + "television-2.svg";
        public const string television_3 = dirname + "television-3.svg";
        public const string television_4 = dirname + "television-4.svg";
        public const string toilet = dirname + "toilet.svg";
        public const string tulips = dirname + "tulips.svg";
        public const string vacuum_cleaner = dirname + "vacuum-cleaner.svg";
        public const string valve = dirname + "valve.svg";
        public const string valve_1 = dirname + "valve-1.svg";
        public const string valve_2 = dirname + "valve-2.svg";
        public const string wall = dirname + "wall.svg";
        public const string wardrobe = dirname + "wardrobe.svg";
        public const string wardrobe_1 = dirname + "wardrobe-1.svg";
        public const string wardrobe_2 = dirname + "wardrobe-2.svg";
        public const string washing_machine = dirname + "washing-machine.svg";
        public const string washing_machine_1 = dirname + "washing-machine-1.svg";
        public const string water_heater = dirname + "water-heater.svg";
        /// <summary>
        /// The plain window series runs from window to window_9, and the field suffixes match the
        /// file suffixes. The next window constant, window_10, is further down and points at a
        /// prefixed file name instead.
        /// </summary>
        public const string window = dirname + "window.svg";
        public const string window_1 = dirname + "window-1.svg";
        public const string window_2 = dirname + "window-2.svg";
        public const string window_3 = dirname + "window-3.svg";
        public const string window_4 = dirname + "window-4.svg";
        public const string window_5 = dirname + "window-5.svg";
        public const string window_6 = dirname + "window-6.svg";
        public const string window_7 = dirname + "window-7.svg";
        public const string window_8 = dirname + "window-8.svg";
        public const string window_9 = dirname + "window-9.svg";
        /// <summary>
        /// From here down to thermostat, every file name starts with a three-digit prefix from 001
        /// to 080 that the field names leave out. The field suffix is chosen apart from the file
        /// name, so the field does not show its path. For example, window_10 resolves to
        /// OzIcon_household/001-window.svg and air_conditioner_2 to 002-air-conditioner-2.svg.
        /// Check the exact string before renaming a file on disk.
        /// </summary>
        public const string window_10 = dirname + "001-window.svg";
        public const string air_conditioner_2 = dirname + "002-air-conditioner-2.svg";
        public const string cctv = dirname + "003-cctv.svg";
        /// <summary>
        /// remote_1 maps to prefix 004 and remote to prefix 005, so in this group the unsuffixed
        /// field is not always the lower-numbered file.
        /// </summary>
        public const string remote_1 = dirname + "004-remote-1.svg";
        public const string remote = dirname + "005-remote.svg";
        /// <summary>
        /// The home files are not in field order. home_8 is file 006, home_7 is 026, and home_6
        /// down to home are 028 through 034, so sorting the constants by name does not sort the
        /// files by prefix.
        /// </summary>
        public const string home_8 = dirname + "006-home-8.svg";
        /// <summary>
        /// The field name smartkey drops the hyphen that the file 007-smart-key.svg keeps, instead
        /// of turning it into an underscore as most fields above do.
        /// </summary>
        public const string smartkey = dirname + "007-smart-key.svg";
        public const string chart = dirname + "008-chart.svg";
        /// <summary>
        /// The plug numbers fall as the prefixes rise: plug_5 is 009, plug_4 is 010, plug_3 is 014,
        /// plug_2 is 015, plug_1 is 049 and plain plug is 058.
        /// </summary>
        public const string plug_5 = dirname + "009-plug-5.svg";
        public const string plug_4 = dirname + "010-plug-4.svg";
        public const string automation = dirname + "011-automation.svg";
        public const string mobile_1 = dirname + "012-mobile-1.svg";
        public const string heating = dirname + "013-heating.svg";
        public const string plug_3 = dirname + "014-plug-3.svg";
        public const string plug_2 = dirname + "015-plug-2.svg";
        public const string locking = dirname + "016-locking.svg";
        public const string lighting = dirname + "017-lighting.svg";
        /// <summary>
        /// door_7 continues the door series by field name, but it resolves to
        /// OzIcon_household/018-door.svg, a file with no numeric suffix of its own. garage_1
        /// likewise resolves to 021-garage.svg.
        /// </summary>
        public const string door_7 = dirname + "018-door.svg";
        public const string microphone = dirname + "019-microphone.svg";
        public const string mobile = dirname + "020-mobile.svg";
        public const string garage_1 = dirname + "021-garage.svg";
        public const string unlock = dirname + "022-unlock.svg";
        public const string locked = dirname + "023-locked.svg";
        public const string eco_home = dirname + "024-eco-home.svg";
        public const string dial_1 = dirname + "025-dial-1.svg";
        public const string home_7 = dirname + "026-home-7.svg";
        public const string power_1 = dirname + "027-power-1.svg";
        public const string home_6 = dirname + "028-home-6.svg";
        public const string home_5 = dirname + "029-home-5.svg";
        public const string home_4 = dirname + "030-home-4.svg";
        public const string home_3 = dirname + "031-home-3.svg";
        public const string home_2 = dirname + "032-home-2.svg";
        public const string home_1 = dirname + "033-home-1.svg";
        public const string home = dirname + "034-home.svg";
        public const string alarm = dirname + "035-alarm.svg";
        /// <summary>
        /// The field suffix and the file suffix differ here. air_conditioner_3 resolves to
        /// 036-air-conditioner-1.svg, while air_conditioner_1 above resolves to the unprefixed
        /// air-conditioner-1.svg.
        /// </summary>
        public const string air_conditioner_3 = dirname + "036-air-conditioner-1.svg";
        public const string dashboard = dirname + "037-dashboard.svg";
        public const string smart_2 = dirname + "038-smart-2.svg";
        public const string smart_1 = dirname + "039-smart-1.svg";
        public const string meter_1 = dirname + "040-meter-1.svg";
        public const string handle_2 = dirname + "041-handle-2.svg";
        public const string handle_1 = dirname + "042-handle-1.svg";
        public const string handle = dirname + "043-handle.svg";
        public const string intercom_1 = dirname + "044-intercom-1.svg";
        public const string blind = dirname + "045-blind.svg";
        public const string voice_control_1 = dirname + "046-voice-control-1.svg";
        public const string voice_control = dirname + "047-voice-control.svg";
        public const string panel = dirname + "048-panel.svg";
        public const string plug_1 = dirname + "049-plug-1.svg";
        /// <summary>
        /// air_conditioner_4 resolves to OzIcon_household/050-air-conditioner.svg, a file name
        /// without a numeric suffix. So the five air conditioner fields point at five different
        /// files.
        /// </summary>
        public const string air_conditioner_4 = dirname + "050-air-conditioner.svg";
        public const string wifi = dirname + "051-wifi.svg";
        public const string power = dirname + "052-power.svg";
        public const string water = dirname + "053-water.svg";
        /// <summary>
        /// switch is a reserved C# keyword, so a field with that bare name would need the @ prefix.
        /// This field is named switch_1 and resolves to 054-switch.svg.
        /// </summary>
        public const string switch_1 = dirname + "054-switch.svg";
        public const string dimmer = dirname + "055-dimmer.svg";
        public const string sensor = dirname + "056-sensor.svg";
        public const string leak = dirname + "057-leak.svg";
        public const string plug = dirname + "058-plug.svg";
        public const string fan = dirname + "059-fan.svg";
        public const string cooler_1 = dirname + "060-cooler.svg";
        public const string light = dirname + "061-light.svg";
        /// <summary>
        /// lightbulb, written as one word, resolves to 062-lightbulb.svg. It is separate from the
        /// light_bulb series above, whose paths use light-bulb file names.
        /// </summary>
        public const string lightbulb = dirname + "062-lightbulb.svg";
        public const string security_camera_1 = dirname + "063-security-camera-1.svg";
        public const string mobile_phone = dirname + "064-mobile-phone.svg";
        public const string fire_alarm = dirname + "065-fire-alarm.svg";
        public const string meter = dirname + "066-meter.svg";
        public const string wireless = dirname + "067-wireless.svg";
        public const string thermostat_1 = dirname + "068-thermostat-1.svg";
        public const string smart = dirname + "069-smart.svg";
        public const string intercom = dirname + "070-intercom.svg";
        public const string deep = dirname + "071-deep.svg";
        public const string smart_home_1 = dirname + "072-smart-home-1.svg";
        public const string smart_home = dirname + "073-smart-home.svg";
        public const string dial = dirname + "074-dial.svg";
        public const string temperature_1 = dirname + "075-temperature-1.svg";
        public const string temperature = dirname + "076-temperature.svg";
        public const string cool = dirname + "077-cool.svg";
        public const string doorbell = dirname + "078-doorbell.svg";
        public const string security_camera = dirname + "079-security-camera.svg";
        public const string thermostat = dirname + "080-thermostat.svg";
        /// <summary>
        /// Food icons run from here to the end and use the same folder prefix as the furniture and
        /// appliance icons. Their field names join words with no underscore, so boiledegg resolves
        /// to OzIcon_household/boiled-egg.svg and hotdog to hot-dog.svg.
        /// </summary>
        public const string bacon = dirname + "bacon.svg";
        public const string boiledegg = dirname + "boiled-egg.svg";
        public const string brochette = dirname + "brochette.svg";
        public const string burrito = dirname + "burrito.svg";
        public const string candy = dirname + "candy.svg";
        public const string cannedfood = dirname + "canned-food.svg";
        public const string chickenleg = dirname + "chicken-leg.svg";
        public const string chocolate = dirname + "chocolate.svg";
        public const string corndog = dirname + "corndog.svg";
        public const string fish = dirname + "fish.svg";
        public const string frenchfries = dirname + "french-fries.svg";
        public const string friedegg = dirname + "fried-egg.svg";
        public const string ham = dirname + "ham.svg";
        public const string hamburger = dirname + "hamburger.svg";
        public const string hotdog = dirname + "hot-dog.svg";
        public const string icecream = dirname + "ice-cream.svg";
        public const string icepop = dirname + "ice-pop.svg";
        public const string lollipop = dirname + "lollipop.svg";
        public const string meat = dirname + "meat.svg";
        public const string noodles = dirname + "noodles.svg";
        public const string pizza = dirname + "pizza.svg";
        public const string pizzaslice = dirname + "pizza-slice.svg";
        public const string ramen = dirname + "ramen.svg";
        public const string roastchicken = dirname + "roast-chicken.svg";
        public const string sausage = dirname + "sausage.svg";
        /// <summary>
        /// sausage1 resolves to sausage-1.svg. In this group the number is added with no
        /// underscore, unlike armchair_1 and the other numbered fields above.
        /// </summary>
        public const string sausage1 = dirname + "sausage-1.svg";
        public const string snack = dirname + "snack.svg";
        public const string sushi = dirname + "sushi.svg";
        public const string taco = dirname + "taco.svg";
        /// <summary>
        /// To add an icon, add a constant here with the exact file name used on disk. Nothing in
        /// this class checks that the file exists or that two constants point at different files.
        /// </summary>
        public const string toast = dirname + "toast.svg";

        /// <summary>
        /// Returns the fixed label Household on every read. Because of the override keyword, the
        /// matching member in OzIconResource must be virtual, abstract or itself an override.
        /// </summary>
        public override string GetName { get { return "Household"; } }
        /// <summary>
        /// Returns the constant description text. A string literal is interned, so each read
        /// returns the same string instance and allocates nothing new.
        /// </summary>
        public override string GetDescription { get { return "Household icon Set"; } }
        /// <summary>
        /// Returns the armchair constant, so the value is OzIcon_household/armchair.svg. The getter
        /// refers to the field instead of repeating the text, so a rename of armchair is carried
        /// here by the compiler, and a new file name for armchair changes this representative icon
        /// too.
        /// </summary>
        public override string GetIcon { get { return armchair; } }
        /// <summary>
        /// Returns 0 on every read. What the number affects depends on the code that reads Order;
        /// this class only supplies the value.
        /// </summary>
        public override int Order { get { return 0; } }

    }
}
