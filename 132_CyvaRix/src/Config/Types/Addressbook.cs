/*
 * Address book sources, with File 0, Ldap 1 and Sql 2.
 */
namespace CyvaRix.Config.Types
{
    public enum Addressbook
    {
        File,
        Ldap,
        Sql,
    };
}
