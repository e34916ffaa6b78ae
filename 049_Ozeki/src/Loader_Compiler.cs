namespace Ozeki
{
	public class Loader_Compiler: OzLoader
	{
		/// <summary>
		/// Takes over the C# code compiler
		/// </summary>
		/// <param name="context">Currently not being used</param>
		public override void CreateTypes(object context)
		{
			// Installs the .NET C# compiler implementation when types are created, before any
			// script connection compiles.
			OzCSharpCodeCompiler_DotNet.TakeOver();
		}

		/// <summary>
		/// Adding features of the Plug-in to OzFeatureManager
		/// </summary>
		/// <param name="context">Currently not being used</param>
		public override void CreateFeatures(object context)
		{
			// Registers the C# compiler feature with the shared feature manager.
			OzFeatureManager.Instance.Add(OzFeatureCSharpCompiler.Instance);
		}

		/// <summary>
		/// Currently no OzApps of the Plug-in has to be added to OzFeatureManager
		/// </summary>
		/// <param name="context">Currently not being used</param>
		public override void CreateApps(object context)
		{
		}
	}
}
