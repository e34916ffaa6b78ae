/*
 * Catalogues the manufacturing icon set as constant relative SVG paths, numbered 001 to 040 inside
 * the set's folder. It overrides the four OzIconResource members with fixed values: the name, a
 * description, the maintenance icon as the representative image, and order 0. Many files share a
 * base name, so the numeric prefix is what makes each path unique.
 */
namespace Ozeki;

public class OzIcon_manufacturing : OzIconResource{
	/// <summary>
	/// Each literal below writes this folder out in full instead of concatenating it.
	/// </summary>
	private const string dirname = "OzIcon_manufacturing/";
	public const string maintenance = "OzIcon_manufacturing/001-maintenance.svg";
	public const string tools = "OzIcon_manufacturing/002-tools.svg";
	public const string calculator = "OzIcon_manufacturing/003-calculator.svg";
	/// <summary>
	/// These suffixes count files that share a base name, and they are not taken from the file
	/// names: saw_1 is 004-saw.svg and saw_2 is 020-saw.svg.
	/// </summary>
	public const string saw_1 = "OzIcon_manufacturing/004-saw.svg";
	/// <summary>
	/// This constant is named printer, but its path is 005-3d printer.svg, with a space kept in the
	/// file name.
	/// </summary>
	public const string printer = "OzIcon_manufacturing/005-3d printer.svg";
	public const string milling_machine_1 = "OzIcon_manufacturing/006-milling machine.svg";
	public const string drill_1 = "OzIcon_manufacturing/007-drill.svg";
	public const string milling_machine_2 = "OzIcon_manufacturing/008-milling machine.svg";
	public const string drill_2 = "OzIcon_manufacturing/009-drill.svg";
	public const string press = "OzIcon_manufacturing/010-press.svg";
	public const string spray_gun = "OzIcon_manufacturing/011-spray gun.svg";
	public const string metal_1 = "OzIcon_manufacturing/012-metal.svg";
	public const string metal_2 = "OzIcon_manufacturing/013-metal.svg";
	public const string metal_3 = "OzIcon_manufacturing/014-metal.svg";
	public const string metal_4 = "OzIcon_manufacturing/015-metal.svg";
	public const string metal_5 = "OzIcon_manufacturing/016-metal.svg";
	public const string welding = "OzIcon_manufacturing/017-welding.svg";
	public const string laser = "OzIcon_manufacturing/018-laser.svg";
	public const string buffing = "OzIcon_manufacturing/019-buffing.svg";
	public const string saw_2 = "OzIcon_manufacturing/020-saw.svg";
	public const string robotic_1 = "OzIcon_manufacturing/021-robotic.svg";
	public const string robotic_2 = "OzIcon_manufacturing/022-robotic.svg";
	public const string winch_1 = "OzIcon_manufacturing/023-winch.svg";
	public const string hydraulic_car = "OzIcon_manufacturing/024-hydraulic car.svg";
	public const string blueprint = "OzIcon_manufacturing/025-blueprint.svg";
	public const string grinder = "OzIcon_manufacturing/026-grinder.svg";
	public const string manufacturing = "OzIcon_manufacturing/027-manufacturing.svg";
	public const string global = "OzIcon_manufacturing/028-global.svg";
	public const string inspection = "OzIcon_manufacturing/029-inspection.svg";
	public const string packing_1 = "OzIcon_manufacturing/030-packing.svg";
	public const string fitting_engine = "OzIcon_manufacturing/031-fitting engine.svg";
	/// <summary>
	/// OzIcon_industrial also declares a router constant with a different path, 028-router.svg, so
	/// callers must qualify the name with the class.
	/// </summary>
	public const string router = "OzIcon_manufacturing/032-router.svg";
	public const string packing_2 = "OzIcon_manufacturing/033-packing.svg";
	public const string factory = "OzIcon_manufacturing/034-factory.svg";
	/// <summary>
	/// Despite having no suffix, packing points to the last of the three packing files (035), after
	/// packing_1 (030) and packing_2 (033).
	/// </summary>
	public const string packing = "OzIcon_manufacturing/035-packing.svg";
	public const string winch_2 = "OzIcon_manufacturing/036-winch.svg";
	public const string hook = "OzIcon_manufacturing/037-hook.svg";
	public const string drill_3 = "OzIcon_manufacturing/038-drill.svg";
	public const string manufacturing_1 = "OzIcon_manufacturing/039-manufacturing.svg";
	public const string manufacturing_2 = "OzIcon_manufacturing/040-manufacturing.svg";
	public override string GetName { get { return "Manufacturing"; } }
	public override string GetDescription { get { return "Manufacturing icon Set"; } }
	/// <summary>
	/// The representative image is therefore OzIcon_manufacturing/001-maintenance.svg.
	/// </summary>
	public override string GetIcon { get { return maintenance; } }
    public override int Order { get { return 0; } }
}
