/*
 * Holds fixed country display names as compile-time string constants.
 */
using Ozeki;


namespace Ozeki
{
	public static class OzCountryNames
	{
		public const string Hungary = "Hungary";
		public const string UK = "United Kingdom";
		public const string USA = "United States of America";
		public const string France = "France";
	}
}
