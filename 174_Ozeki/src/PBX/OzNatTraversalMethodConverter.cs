using Ozeki.Network;

namespace Ozeki.PBX
{
	/// <summary>
	/// Extension method to convert OzPbx_NatTraversalMethod to NatTraversalMethod.
	/// </summary>
	public static class OzNatTraversalMethodConverter
	{
		/// <summary>
		/// Converts the enum value.
		/// </summary>
		/// <param name="value">The value.</param>
		public static NatTraversalMethod AsTraversalMethod(this OzPbx_NatTraversalMethod value)
		{
			// No_Nat maps to None, not Disabled. Every other value, including ones added later,
			// maps to Disabled.
			switch (value)
			{
			case OzPbx_NatTraversalMethod.No_Nat:
				return NatTraversalMethod.None;
			case OzPbx_NatTraversalMethod.Manual:
				return NatTraversalMethod.Manual;
			default:
				return NatTraversalMethod.Disabled;
			}
		}
	}
}
