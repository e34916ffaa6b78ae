/*
 * Install page for PBX extensions, using a vertical component install list that offers the PBX
 * extension type selector.
 */
namespace Ozeki
{
    public class Page_Install_Extensions : OzGPC_BlueInstallSinglePage
	{
		public Page_Install_Extensions() : base("Install new extension", string.Empty, "Click install")
		{
			RegisterTypeSelector(new Ozeki.PBX.OzGPC_TypeSelector_PbxExtension());
		}

		protected override OzGPC_BlueInstallList CreateInstallList() { return new OzGPC_PbxComponentInstallList(OzListItemType.Vertical); }
	}
}
