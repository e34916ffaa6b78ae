/*
 * Catalogues the industrial icon set as compile-time string constants, each a relative SVG path
 * that begins with the set's folder name. It also overrides four OzIconResource members to give
 * the set's display name, description, representative icon and order value. Because the members
 * are const, a caller that writes OzIcon_industrial.gear gets the literal inlined at compile time.
 * The class keeps no state, and every override returns a fixed value.
 */
namespace Ozeki;

public class OzIcon_industrial : OzIconResource{
	/// <summary>
	/// Holds the set's folder prefix, but none of the path constants below are built from it; each
	/// literal spells the folder out in full. Renaming the folder therefore means editing every
	/// literal as well as this value.
	/// </summary>
	private const string dirname = "OzIcon_industrial/";
	/// <summary>
	/// The first block is numbered 001 to 036 with hyphenated names, and a _1 or _2 suffix on a
	/// constant mirrors the -1 or -2 in its file name: battery_1 maps to 003-battery-1.svg and
	/// factory_2 to 014-factory-2.svg.
	/// </summary>
	public const string barrel = "OzIcon_industrial/001-barrel.svg";
	public const string battery = "OzIcon_industrial/002-battery.svg";
	public const string battery_1 = "OzIcon_industrial/003-battery-1.svg";
	public const string cart = "OzIcon_industrial/004-cart.svg";
	public const string cone = "OzIcon_industrial/005-cone.svg";
	public const string container = "OzIcon_industrial/006-container.svg";
	public const string container_1 = "OzIcon_industrial/007-container-1.svg";
	public const string conveyor = "OzIcon_industrial/008-conveyor.svg";
	public const string professional = "OzIcon_industrial/009-professional.svg";
	public const string engineer = "OzIcon_industrial/010-engineer.svg";
	public const string eolic_energy = "OzIcon_industrial/011-eolic-energy.svg";
	public const string factory = "OzIcon_industrial/012-factory.svg";
	public const string factory_1 = "OzIcon_industrial/013-factory-1.svg";
	public const string factory_2 = "OzIcon_industrial/014-factory-2.svg";
	public const string forklift = "OzIcon_industrial/015-forklift.svg";
	public const string fuel_truck = "OzIcon_industrial/016-fuel-truck.svg";
	public const string fuel_station = "OzIcon_industrial/017-fuel-station.svg";
	public const string tanker = "OzIcon_industrial/018-tanker.svg";
	public const string gear = "OzIcon_industrial/019-gear.svg";
	public const string gear_1 = "OzIcon_industrial/020-gear-1.svg";
	public const string helmet = "OzIcon_industrial/021-helmet.svg";
	public const string nuclear_plant = "OzIcon_industrial/022-nuclear-plant.svg";
	public const string oil = "OzIcon_industrial/023-oil.svg";
	public const string oil_1 = "OzIcon_industrial/024-oil-1.svg";
	public const string oil_2 = "OzIcon_industrial/025-oil-2.svg";
	public const string pump_jack = "OzIcon_industrial/026-pump-jack.svg";
	public const string product = "OzIcon_industrial/027-product.svg";
	public const string radiation = "OzIcon_industrial/028-radiation.svg";
	public const string robotic_arm = "OzIcon_industrial/029-robotic-arm.svg";
	public const string robot_arm = "OzIcon_industrial/030-robot-arm.svg";
	public const string solar_panel = "OzIcon_industrial/031-solar-panel.svg";
	public const string tank = "OzIcon_industrial/032-tank.svg";
	public const string tool = "OzIcon_industrial/033-tool.svg";
	public const string truck = "OzIcon_industrial/034-truck.svg";
	public const string valve = "OzIcon_industrial/035-valve.svg";
	public const string voltmeter = "OzIcon_industrial/036-voltmeter.svg";

	//robot pictograms
	private const string robotdir = "robot-pictograms/";
	/// <summary>
	/// Neither dirname nor robotdir is joined into these literals; each one writes both the set
	/// folder and the subfolder itself. robot_29 resolves to
	/// OzIcon_industrial/robot-pictograms/robot-29.svg, and this block has no numeric prefixes.
	/// </summary>
	public const string robot = "OzIcon_industrial/robot-pictograms/robot.svg";
	public const string robot_1 = "OzIcon_industrial/robot-pictograms/robot-1.svg";
	public const string robot_2 = "OzIcon_industrial/robot-pictograms/robot-2.svg";
	public const string robot_3 = "OzIcon_industrial/robot-pictograms/robot-3.svg";
	public const string robot_4 = "OzIcon_industrial/robot-pictograms/robot-4.svg";
	public const string robot_5 = "OzIcon_industrial/robot-pictograms/robot-5.svg";
	public const string robot_6 = "OzIcon_industrial/robot-pictograms/robot-6.svg";
	public const string robot_7 = "OzIcon_industrial/robot-pictograms/robot-7.svg";
	public const string robot_8 = "OzIcon_industrial/robot-pictograms/robot-8.svg";
	public const string robot_9 = "OzIcon_industrial/robot-pictograms/robot-9.svg";
	public const string robot_10 = "OzIcon_industrial/robot-pictograms/robot-10.svg";
	public const string robot_11 = "OzIcon_industrial/robot-pictograms/robot-11.svg";
	public const string robot_12 = "OzIcon_industrial/robot-pictograms/robot-12.svg";
	public const string robot_13 = "OzIcon_industrial/robot-pictograms/robot-13.svg";
	public const string robot_14 = "OzIcon_industrial/robot-pictograms/robot-14.svg";
	public const string robot_15 = "OzIcon_industrial/robot-pictograms/robot-15.svg";
	public const string robot_16 = "OzIcon_industrial/robot-pictograms/robot-16.svg";
	public const string robot_17 = "OzIcon_industrial/robot-pictograms/robot-17.svg";
	public const string robot_18 = "OzIcon_industrial/robot-pictograms/robot-18.svg";
	public const string robot_19 = "OzIcon_industrial/robot-pictograms/robot-19.svg";
	public const string robot_20 = "OzIcon_industrial/robot-pictograms/robot-20.svg";
	public const string robot_21 = "OzIcon_industrial/robot-pictograms/robot-21.svg";
	public const string robot_22 = "OzIcon_industrial/robot-pictograms/robot-22.svg";
	public const string robot_23 = "OzIcon_industrial/robot-pictograms/robot-23.svg";
	public const string robot_24 = "OzIcon_industrial/robot-pictograms/robot-24.svg";
	public const string robot_25 = "OzIcon_industrial/robot-pictograms/robot-25.svg";
	public const string robot_26 = "OzIcon_industrial/robot-pictograms/robot-26.svg";
	public const string robot_27 = "OzIcon_industrial/robot-pictograms/robot-27.svg";
	public const string robot_28 = "OzIcon_industrial/robot-pictograms/robot-28.svg";
	public const string robot_29 = "OzIcon_industrial/robot-pictograms/robot-29.svg";

	/// <summary>
	/// This block restarts its numbering at 001, so its prefixes repeat those of the first block,
	/// as 001-camera.svg sits beside 001-barrel.svg. Only the full file name tells such files
	/// apart, so a new file must not reuse a name that already exists in the folder.
	/// </summary>
	public const string camera = "OzIcon_industrial/001-camera.svg";
	public const string laptop = "OzIcon_industrial/002-laptop.svg";
	public const string fan = "OzIcon_industrial/003-fan.svg";
	/// <summary>
	/// File names in this block keep spaces where the first block uses hyphens, and the constant
	/// must match the file name character for character, space included.
	/// </summary>
	public const string air_conditioner = "OzIcon_industrial/004-air conditioner.svg";
	public const string smart_tv = "OzIcon_industrial/005-smart tv.svg";
	public const string speakers = "OzIcon_industrial/006-speakers.svg";
	/// <summary>
	/// Here the suffix exists only on the constant: fan is 003-fan.svg and fan_1 is 007-fan.svg,
	/// and the numeric prefix is what separates the two files.
	/// </summary>
	public const string fan_1 = "OzIcon_industrial/007-fan.svg";
	public const string washing_machine = "OzIcon_industrial/008-washing machine.svg";
	public const string monitor = "OzIcon_industrial/009-monitor.svg";
	public const string smartphone = "OzIcon_industrial/010-smartphone.svg";
	public const string refrigerator = "OzIcon_industrial/011-refrigerator.svg";
	public const string telephone = "OzIcon_industrial/012-telephone.svg";
	public const string printer = "OzIcon_industrial/013-printer.svg";
	public const string rice_cooker = "OzIcon_industrial/014-rice cooker.svg";
	public const string headphones = "OzIcon_industrial/015-headphones.svg";
	public const string microwave = "OzIcon_industrial/016-microwave.svg";
	public const string iron = "OzIcon_industrial/017-iron.svg";
	public const string blender = "OzIcon_industrial/018-blender.svg";
	public const string hairdryer = "OzIcon_industrial/019-hairdryer.svg";
	public const string pocket_camera = "OzIcon_industrial/020-pocket camera.svg";
	public const string vacuum = "OzIcon_industrial/021-vacuum.svg";
	public const string desk_lamp = "OzIcon_industrial/022-desk lamp.svg";
	public const string action_camera = "OzIcon_industrial/023-action camera.svg";
	public const string gps = "OzIcon_industrial/024-gps.svg";
	public const string lamp = "OzIcon_industrial/025-lamp.svg";
	public const string smartwatch = "OzIcon_industrial/026-smartwatch.svg";
	public const string projector = "OzIcon_industrial/027-projector.svg";
	public const string router = "OzIcon_industrial/028-router.svg";
	public const string fax = "OzIcon_industrial/029-fax.svg";
	public const string flashlight = "OzIcon_industrial/030-flashlight.svg";
	public const string cctv = "OzIcon_industrial/031-cctv.svg";
	public const string game_controller = "OzIcon_industrial/032-game controller.svg";
	public const string flash_disk = "OzIcon_industrial/033-flash disk.svg";
	public const string plug = "OzIcon_industrial/034-plug.svg";
	public const string air_cooler = "OzIcon_industrial/035-air cooler.svg";
	public const string toaster = "OzIcon_industrial/036-toaster.svg";
	public const string satellite_dish = "OzIcon_industrial/037-satellite dish.svg";
	public const string fingerprint = "OzIcon_industrial/038-fingerprint.svg";
	public const string machine = "OzIcon_industrial/039-machine.svg";
	public const string mic = "OzIcon_industrial/040-mic.svg";
	public const string walkie_talkie = "OzIcon_industrial/041-walkie talkie.svg";
	public const string voice_recorder = "OzIcon_industrial/042-voice recorder.svg";
	public const string video_camera = "OzIcon_industrial/043-video camera.svg";
	public const string chip = "OzIcon_industrial/044-chip.svg";
	public const string power_bank = "OzIcon_industrial/045-power bank.svg";
	public const string radio = "OzIcon_industrial/046-radio.svg";
	/// <summary>
	/// This works the same way as fan_1: video_camera is 043-video camera.svg and video_camera_1 is
	/// 047-video camera.svg.
	/// </summary>
	public const string video_camera_1 = "OzIcon_industrial/047-video camera.svg";
	public const string ipod = "OzIcon_industrial/048-ipod.svg";
	public const string electric_plug = "OzIcon_industrial/049-electric plug.svg";
	/// <summary>
	/// This resolves to 050-battery.svg, which is distinct from battery (002-battery.svg) and
	/// battery_1 (003-battery-1.svg). All three blocks share one class scope, so every constant
	/// name must be unique across the whole class.
	/// </summary>
	public const string battery_2 = "OzIcon_industrial/050-battery.svg";
	public override string GetName { get { return "Industrial"; } }
	/// <summary>
	/// The description is the display name followed by " icon Set", the same pattern the other icon
	/// set classes use.
	/// </summary>
	public override string GetDescription { get { return "Industrial icon Set"; } }
	/// <summary>
	/// This reuses factory_1, so the set's representative image is
	/// OzIcon_industrial/013-factory-1.svg. Renaming or removing that constant breaks this property
	/// at compile time.
	/// </summary>
	public override string GetIcon { get { return factory_1; } }
    /// <summary>
    /// Every icon set class shown here returns 0, so Order alone does not tell them apart.
    /// </summary>
    public override int Order { get { return 0; } }
}
