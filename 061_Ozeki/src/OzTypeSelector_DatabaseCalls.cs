/*
 * Defines the selection form for database call types, listing the registered OzC_DatabaseCalls
 * subclasses through the solo type selector display.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of database you wish to create. If your database server is not listed, use the ODBC or OLEDB connection.")]
    public class OzTypeSelector_DatabaseCalls : OzTypeSelector_Reg<OzC_DatabaseCalls>
    {
        public const string DescriptionTitle="SQL calls";
        
        public OzTypeSelector_DatabaseCalls()
        {
            this.TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo);
        }
    }
}
