/*
 * Declares two type selectors, one for types implementing IOzAlarmSource and one for types
 * implementing IOzNotificationChannel.
 */
namespace Ozeki
{
	[OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
	public class OzTypeSelectorAlarmSource : OzTypeSelector_Reg<IOzAlarmSource>
	{}

	[OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
	public class OzTypeSelectorNotificationChannel : OzTypeSelector_Reg<IOzNotificationChannel>
	{}

}
