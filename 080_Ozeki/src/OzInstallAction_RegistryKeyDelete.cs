/*
 * An install action that, when the bitness flags allow it, removes the listed values from a
 * registry key on install. It does not override uninstall.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_RegistryKeyDelete", Namespace = "Ozeki")]
	public class OzInstallAction_RegistryKeyDelete : OzInstallAction_RegistryKey
	{
		protected override void DoInstall()
		{
			if (ShouldExecute() == false)
				return;

			DeleteRegistryKey();
		}

		public override string ToString()
		{
			return "Delete registry key: " + RegKey;
		}
	}
}
