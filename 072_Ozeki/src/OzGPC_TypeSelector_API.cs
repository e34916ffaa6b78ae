/*
 * Type selector for APIs. The static constructor searches all assemblies once for types derived
 * from IOzAPI. Each RegisterChildTypes call registers every found type as a child entity type and
 * then calls the base implementation.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Application Programming Interface (API)")]
    [OzA_FormHeader(DescriptionLabel = "Please select the API type.")]
    public class OzGPC_TypeSelector_API : OzTypeSelectorWithIcon
    {
        public const string API_icon = "OzGPC_TypeSelector_API_icon.svg";


        private static readonly System.Type[] _apiTypes;

        static OzGPC_TypeSelector_API()
        {
            _apiTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(IOzAPI));
        }
        protected override void RegisterChildTypes()
        {
            foreach (var apiType in _apiTypes)
            {
                RegisterChildEntityType(apiType);
            }
            base.RegisterChildTypes();
        }
    }
}
