using System.Net.Sockets;

namespace Ozeki
{
	/// <summary>
	/// Extension loader and registrator.
	/// </summary>
	public class RalleTix_Email : OzLoaderSystem
	{
		/// <summary>
		/// Create hook.
		/// </summary>
		public override void Create(object context)
		{
			// Registering the feature here makes e-mail available once the extension is created.
			OzFeatureManager.Instance.Add(OzFeatureEmail.Instance);
		}
	}
}
