namespace Ozeki
{
	/// <summary>
	/// Loader for the credits module; registers its types at startup.
	/// </summary>
	public class Loader_Credits : OzLoader
	{
		/// <summary>
		/// Types need to be registered so their use is made possible. This is because they will be loaded from the persist system.
		/// </summary>
		/// <param name="context"></param>
		public override void CreateTypes(object context)
		{
			// Must be registered before persisted data is loaded, or saved OzPowerCredits entries
			// cannot be recreated.
			OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerCredits));
		}

		public override void CreateFeatures(object context)
		{
		}

		public override void CreateApps(object context)
		{
		}
	}
}
