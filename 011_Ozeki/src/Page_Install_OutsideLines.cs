/*
 * Install page for outside lines, using a vertical component install list that offers the outside
 * line type selector.
 */
namespace Ozeki
{
    public class Page_Install_OutsideLines : OzGPC_BlueInstallSinglePage
	{
		public Page_Install_OutsideLines() : base("Install new Outside line", string.Empty, "Click install")
		{
			RegisterTypeSelector(new OzGPC_EntityTypeSelector_OutsideLines());
		}

		protected override OzGPC_BlueInstallList CreateInstallList() { return new OzGPC_PbxComponentInstallList(OzListItemType.Vertical); }
	}
}
