/*
 * Lists the registered extension types for the user to pick from, ordered by the Order value of
 * each type's OzA_Description attribute.
 */
using Ozeki;
using Ozeki.Api.Http;
using System.Collections.Generic;
using System.Linq;


namespace Ozeki.PBX
{
    [Ozeki.OzA_NiceTypeName("Extensions")]
    [Ozeki.OzA_FormHeader(DescriptionLabel = "Please select the type of extension you wish to install.")]
	public class OzGPC_TypeSelector_PbxExtension : OzTypeSelector_Reg<OzC_PbxExtension>
    {
        public const string Section_Standard_Extensions = "Standard Extensions";
        public const int Section_Standard_Extensions_Order = -1000;

        public const string Section_PBX_Services = "PBX Services";
        public const int Section_PBX_Services_Order = -1000;

        public override List<System.Type> OrderTypeList(List<System.Type> typeList)
        {
            return typeList.OrderBy(x => 
            {
                var description = OzEntityDescription.Create(x).GetCustomAttribute(typeof(OzA_Description)) as OzA_Description;
                if (description == null)
                {
                    // Types without an OzA_Description sort first, since int.MinValue is below any
                    // Order. OrderBy is stable, so ties keep their incoming order.
                    return int.MinValue;
                }
                return description.Order;
            }).ToList();
        }
	}
}
