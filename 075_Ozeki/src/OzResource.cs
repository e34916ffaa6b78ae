using System;

namespace Ozeki
{
	/// <summary>
	/// Names the type that provides the selectable values of a member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class OzResource : Attribute
	{
		/// <summary>
		/// Names the type that supplies the selectable values, as used with OzBaudRateList on
		/// BaudRate.
		/// </summary>
		public OzResource(Type resourceProvider)
		{
			ResourceProvider = resourceProvider;
		}

		public Type ResourceProvider { get; private set; }
	}
}
