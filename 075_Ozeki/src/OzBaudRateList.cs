/*
 * Supplies the fixed baud-rate choices, fastest first, and 115200 as the default selection.
 */
namespace Ozeki
{
	public static class OzBaudRateList
	{
		public static int[] GetResources()
		{
			return new int[] {
				230400,
				115200,
				57600,
				56000,
				38400,
				28800,
				19200,
				14400,
				9600,
				4800,
				2400,
				1200 };
		}

		public static int DefaultValue()
		{
			return 115200;
		}
	}
}
