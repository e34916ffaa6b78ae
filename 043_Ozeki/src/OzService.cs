/*
 * Service type that inherits everything from OzProduct and adds only attributes. These set its
 * display name, icon and description text, and make a click on a list row open the form.
 */
using Ozeki.OzA_AForm_adds;
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractList_adds;
using Ozeki.OzA_AbstractForm_adds;
using System.Runtime.Serialization; 

namespace Ozeki
{ 
    [OzA_NiceTypeName("Service", ShortName = "Service")]
    [OzA_Icon("layers-image.svg")]
    [OzA_FormHeader(DescriptionLabel = "A service is the action of helping or doing work for someone.")]
    [OzA_Description("A service is the action of helping or doing work for someone.")]
    [DataContract(Name = "OzService", Namespace = "Ozeki")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form)]
    public class OzService : OzProduct { }
}
