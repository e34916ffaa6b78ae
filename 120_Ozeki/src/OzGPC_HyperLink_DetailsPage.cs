namespace Ozeki
{
    /// <summary>
    /// A link to the details page of a connection, showing its name.
    /// </summary>
    public class OzGPC_HyperLink_DetailsPage : OzGPC_Hyperlink
    {
        public OzGPC_HyperLink_DetailsPage() : base("")
        {
        }

        public OzGPC_HyperLink_DetailsPage(OzC connection) : this()
        {
            if (connection == null)
                return;
            Href = "?a=" + OzEntityDescription<OzC>.Get.DetailsPageName + "&ConnectionID=" + CyneTraStrings.UrlEncode(connection.ID) + CyneTraStrings.NoCacheRandomString();
            Text = connection.Name;
        }
    }
}
