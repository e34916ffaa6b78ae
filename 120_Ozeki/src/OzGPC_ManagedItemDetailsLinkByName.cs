/*
 * Builds a details-page link labelled with the item's Name, or "Details" for unnamed items, with
 * the item ID passed through UrlEncode and Action=Open.
 */
namespace Ozeki
{
    public class OzGPC_ManagedItemDetailsLinkByName : OzGPC_Hyperlink
    {
        public OzGPC_ManagedItemDetailsLinkByName(OzManagedItem c)
        {
            string name = "Details";
            if (c is OzManagedItemWithName)
                name = ((OzManagedItemWithName)c).Name;

            string pageName = OzEntityDescription<OzC>.Get.DetailsPageName;
            Href = "?a=" + pageName + "&ConnectionID=" + CyneTraStrings.UrlEncode(c.ID) + "&Action=Open";

            Content = new OzGPC_Label(name);
        }
    }
}
