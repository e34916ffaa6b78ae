namespace Ozeki
{
    public class OzLDAP_Tutorial_Pictures
    {
        public const string LDAP_general_tab = "LDAP_general_settings.png";
        public const string LDAP_mapping_tab = "LDAP_mapping.png";
    }
}
