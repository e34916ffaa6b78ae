/*
 * Four provider kinds; an unset field reads as Odbc, value 0.
 */
namespace CyvaRix.Config.Types
{
    public enum DatabaseProviderType
    {
        Odbc,
        OleDb,
        Oracle,
        SQLServer
    }
}
