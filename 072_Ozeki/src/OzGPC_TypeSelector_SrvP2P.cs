/*
 * Type selector for chat domains that offers a fixed list containing only OzSrvChat. The array is
 * built once in the static constructor. Each RegisterChildTypes call registers the array's types
 * and then calls the base implementation.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Chat domain type")]
    [OzA_FormHeader(DescriptionLabel = "Please select the chat domain type you wish to create.")]
    public class OzGPC_TypeSelector_SrvP2P : OzTypeSelectorWithIcon
    {
        public const string API_icon = "OzGPC_TypeSelector_API_icon.svg";


        private static readonly System.Type[] _apiTypes;

        static OzGPC_TypeSelector_SrvP2P()
        {
            _apiTypes = new System.Type[]
                { typeof(OzSrvChat), };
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
