/*
 * Combo box built on OzGPC_ComboBoxByType over OzConnectionManager.Instance, with OzC_Database as
 * the item type and OzTypeSelector_Database as the type selector.
 */
namespace Ozeki
{
    public class OzGPC_ComboBoxDatabase : OzGPC_ComboBoxByType
    {
        public OzGPC_ComboBoxDatabase()
            : base("Database", OzConnectionManager.Instance, typeof(OzC_Database), typeof(OzTypeSelector_Database))
        { 
        }
    }
}
